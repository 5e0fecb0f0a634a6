namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// Certificate expiry API response model.
/// </summary>
public class CertificateInfoApiResponse
{
    /// <summary>
    /// Expiration date; null when unknown.
    /// </summary>
    public DateTimeOffset? Expires { get; set; }

    /// <summary>
    /// Status (<see cref="UserCertificateStatusApiResponse"/>).
    /// </summary>
    public int Status { get; set; }
}
