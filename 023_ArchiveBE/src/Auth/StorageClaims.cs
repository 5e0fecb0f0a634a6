/*
 * Pairs a storage with its claims; ArchivePrincipal filters storage ids on these.
 */
using Archive.Enums.Policys;

namespace Archive.BE.Auth;

public class StorageClaims
{
    public StorageQuickLook Storage { get; set; } = null!;
    public List<ClaimEnum> Claims { get; set; } = null!;
}
