using Archive.BE.Auth;

namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// User API response model.
/// </summary>
public class UserApiResponse : UserQuickLookApiResponse
{
    /// <summary>
    /// Storage claims.
    /// </summary>
    public List<StorageClaimsApiResponse>? StorageClaims { get; }

    /// <summary>
    /// Notification address.
    /// </summary>
    public string? NotificationAddress { get; }

    /// <summary>
    /// Certificate.
    /// </summary>
    public CertificateApiResponse Certificate { get; }

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="user"></param>
    public UserApiResponse(SourceSystem user) : base(user)
    {
        // A null claims list stays null in the response instead of becoming empty.
        StorageClaims = user.StorageClaims?.Select(x => new StorageClaimsApiResponse(x)).ToList();
        NotificationAddress = user.NotificationAddress;
        // Constructed even when user.Certificate is null; what that does depends on the
        // CertificateApiResponse constructor.
        Certificate = new CertificateApiResponse(user.Certificate);
    }
}
