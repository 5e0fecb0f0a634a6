/*
 * Maps a StorageEntity either to a short Id/Name view or to the full Storage with the claims that
 * each linked source system holds on it.
 */
using Archive.BE.Auth;
using Archive.DAL.Base.Entitys;
using Archive.Enums.Policys;

namespace Archive.DAL.Extensions;

internal static class StorageEntityExtensions
{
    internal static StorageQuickLook ToDomainObjectQuickLook(this StorageEntity storageEntity)
    {
        return new StorageQuickLook
        {
            Name = storageEntity.Name,
            Id = storageEntity.Id
        };
    }

    /// <summary>
    /// Links to deleted source systems are left out, and each claim Id is cast to ClaimEnum.
    /// SourceSystemClaims is null when the link collection was not loaded.
    /// </summary>
    internal static Storage ToDomainObject(this StorageEntity storageEntity)
    {
        return new Storage
        {
            Id = storageEntity.Id,
            Name = storageEntity.Name,
            SourceSystemClaims = storageEntity.SourceSystemStorages?.Where(ssSt => !ssSt.SourceSystem.IsDeleted).Select(ssSt =>
            {
                return new SourceSystemClaims
                {
                    SourceSystem = new SourceSystemQuickLook() { Id = ssSt.SourceSystem?.Id ?? 0, Name = ssSt.SourceSystem?.Name },
                    Claims = ssSt.SourceSystemStorageClaims.Select(ssStCl => (ClaimEnum)ssStCl.Claim.Id) .ToList()
                };
            }).ToList()
        };
    }
}
