/*
 * Result of a certificate check: a validity flag plus the source system, storage claims and
 * superuser data an ArchivePrincipal holds.
 */
namespace Archive.BE.Auth;

public class CertificateCheckResult
{
    public bool IsValid { get; set; }
    public SourceSystemQuickLook SourceSystem { get; set; }
    public List<StorageClaims> StorageClaims { get; set; }
    public bool IsSuperUser { get; set; }
    public int SuperuserId { get; set; }
}
