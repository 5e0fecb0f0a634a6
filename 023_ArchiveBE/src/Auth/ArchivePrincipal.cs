/*
 * Claims principal built from a claim array under a named authentication scheme, extended with the
 * source system, per-storage claim lists and superuser fields. StorageIds, Manageable and Storages
 * are recomputed from StorageClaims on every read and are null when StorageClaims is null.
 */
using System.Security.Claims;
using Archive.BE;
using Archive.Enums.Policys;
using Archive.Helpers;

namespace Archive.BE.Auth;

public class ArchivePrincipal : ClaimsPrincipal
{
    public SourceSystemQuickLook SourceSystem { get; set; } = null!;
    public List<StorageClaims> StorageClaims { get; set; } = null!;
    public bool IsSuperUser { get; set; }
    public int SuperuserId { get; set; }
    
    public List<int>? StorageIds => GetStorageIds();
    /// <summary>
    /// Ids of storages whose claim list contains Manage.
    /// </summary>
    public List<int>? Manageable => GetStorageIds(ClaimEnum.Manage);

    public List<StorageQuickLook>? Storages => GetStorages();
    
    public ArchivePrincipal(Claim[] claims, string schemeName) : 
        base(new ClaimsIdentity(claims, schemeName))
    {
    }

    /// <summary>
    /// With StorageClaims [{Storage 3, [Manage]}, {Storage 5, []}], HasClaim(3, Manage) is true and
    /// HasClaim(5, Manage) is false.
    /// </summary>
    public bool HasClaim(int stId, ClaimEnum claim) => 
        GetStorageIds(claim).Contains(stId);

    public bool HasClaim(List<int> stIds, ClaimEnum claim) => 
        stIds.Inside(GetStorageIds(claim));

    /// <summary>
    /// Keeps a storage when claims.Inside(sc.Claims) holds for its claim list.
    /// </summary>
    private List<int>? GetStorageIds(List<ClaimEnum> claims) =>
        StorageClaims?
            .Where(sc => claims.Inside(sc.Claims))
            .Select(sc => sc.Storage.Id)
            .ToList();

    /// <summary>
    /// Duplicates are kept: a storage appearing in two entries that both hold the claim yields its
    /// id twice.
    /// </summary>
    private List<int>? GetStorageIds(ClaimEnum claim) =>
        StorageClaims?
            .Where(sc => sc.Claims.Contains(claim))
            .Select(sc => sc.Storage.Id)
            .ToList();
    
    private List<int>? GetStorageIds() =>
        StorageClaims?
            .Select(sc => sc.Storage.Id)
            .ToList();
    
    private List<StorageQuickLook>? GetStorages() =>
        StorageClaims?
            .Select(sc => sc.Storage)
            .ToList();
}
