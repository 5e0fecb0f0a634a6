/*
 * Maps a SourceSystemEntity either to a short Id/Name view or to the full SourceSystem with its
 * certificate and per-storage claims. Navigations that were not loaded are tolerated and come
 * through as null instead of throwing.
 */
using Archive.BE.Auth;
using Archive.DAL.Base.Entitys;
using Archive.Enums.Policys;

namespace Archive.DAL.Extensions;

internal static class SourceSystemEntityExtensions
{
    internal static SourceSystemQuickLook ToDomainObjectQuickLook(this SourceSystemEntity userEntity)
    {
        return new SourceSystemQuickLook
        {
            Id = userEntity.Id,
            Name = userEntity.Name
        };
    }

    internal static SourceSystem ToDomainObject(this SourceSystemEntity userEntity)
    {
        var certificateLookup = userEntity.Certificate;

        Certificate? certificate = null;
        // A missing certificate row gives a null Certificate.
        if (certificateLookup != null)
        {
            certificate = new Certificate(userEntity.Certificate.Thumbprint, userEntity.Certificate.Modified, userEntity.Certificate.CertificateRaw);
        }

        var storagesLookup = userEntity.SourceSystemStorages;

        List<StorageClaims>? storageClaims = null;
        // A null storage link collection gives null StorageClaims, which is not the same as an
        // empty list. A link whose Storage is missing gets Id 0 and a null Name.
        if (storagesLookup != null)
        {
            storageClaims = storagesLookup.Select(ssSt =>
            {
                var st = new StorageClaims()
                {
                    Storage = new StorageQuickLook() { Id = ssSt.Storage?.Id ?? 0, Name = ssSt.Storage?.Name }
                };

                // Each claim Id is cast directly to ClaimEnum, so the claim ids and the enum
                // values must match. Claims is null when the link's claim collection is null.
                st.Claims = ssSt.SourceSystemStorageClaims?.Select(ssStCl => (ClaimEnum)ssStCl.Claim.Id)
                    .ToList();

                return st;
            }).ToList();
        }

        return new SourceSystem
        {
            Id = userEntity.Id,
            NotificationAddress = userEntity.NotificationAddress,
            Name = userEntity.Name,
            StorageClaims = storageClaims,
            Certificate = certificate
        };
    }
}
