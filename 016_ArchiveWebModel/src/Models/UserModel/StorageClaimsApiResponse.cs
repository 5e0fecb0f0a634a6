using Archive.BE.Auth;
using Archive.Enums.Policys;

namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// Storage-claims API response model.
/// </summary>
public class StorageClaimsApiResponse
{
    /// <summary>
    /// Storage quick look.
    /// </summary>
    public StorageQuickLookApiResponse Storage { get; set; }

    /// <summary>
    /// Claims.
    /// </summary>
    public List<ClaimEnum> Claims { get; set; }

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="storageClaims"></param>
    public StorageClaimsApiResponse(StorageClaims storageClaims)
    {
        // Throws if storageClaims.Storage is null; the quick look is rebuilt rather than exposing
        // the business entity.
        Storage = new StorageQuickLookApiResponse(storageClaims.Storage);
        // The list reference is shared with the entity, not copied.
        Claims = storageClaims.Claims;
    }
}
