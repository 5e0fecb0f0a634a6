/*
 * Converts API storage claim entries into domain StorageClaims, one per entry in the same order;
 * each keeps its Claims and refers to its storage only by Id through a StorageQuickLook.
 */
using Archive.BE.Auth;
using Archive.Web.Model.Models.UserModel;

namespace Archive.Web.Model.Extensions;

internal static class StorageClaimsExtensions
{
    internal static List<StorageClaims> ToDomainObject(this List<StorageClaimsApiRequest> request)
    {
        return request.Select(x => x.ToDomainObject()).ToList();
    }

    internal static StorageClaims ToDomainObject(this StorageClaimsApiRequest request)
    {
        return new StorageClaims()
        {
            Claims = request.Claims,
            Storage = new StorageQuickLook()
            {
                Id = request.StorageId,
            }
        };
    }
}
