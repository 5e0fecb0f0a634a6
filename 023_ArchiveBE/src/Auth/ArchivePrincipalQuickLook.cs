/*
 * Serializable snapshot of an ArchivePrincipal with camelCase JSON names, copying only its source
 * system, storage claims and superuser fields.
 */
using System.Text.Json.Serialization;

namespace Archive.BE.Auth;

public class ArchivePrincipalQuickLook
{
    [JsonPropertyName("sourceSystem")]
    public SourceSystemQuickLook SourceSystem { get; set; } = null!;
    [JsonPropertyName("storageClaims")]
    public List<StorageClaims> StorageClaims { get; set; } = null!;
    [JsonPropertyName("isSuperUser")]
    public bool IsSuperUser { get; set; }
    [JsonPropertyName("superuserId")]
    public int SuperuserId { get; set; }

    public ArchivePrincipalQuickLook(ArchivePrincipal principal)
    {
        SourceSystem = principal.SourceSystem;
        // Copies the reference, so this list is the same instance the principal holds; changes to
        // one show in the other.
        StorageClaims = principal.StorageClaims;
        IsSuperUser = principal.IsSuperUser;
        SuperuserId = principal.SuperuserId;
    }
}
