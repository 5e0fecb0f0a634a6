using Archive.BE.Users;
using System.Text.Json.Serialization;

namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// Superuser-update API request model.
/// </summary>
public class SuperuserUpdateApiRequest
{
    /// <summary>
    /// Thumbprint.
    /// </summary>
    public string? Thumbprint { get; set; }
    /// <summary>
    /// Certificate.
    /// </summary>
    public string? Certificate { get; set; }
    /// <summary>
    /// Certificate raw.
    /// </summary>
    [JsonIgnore]
    public byte[]? CertificateRaw { get; set; }
    /// <summary>
    /// Get certificate info choice.
    /// </summary>
    /// <returns></returns>
    public UserCertificateInfoChoice GetCertificateInfoChoice()
    {
        // Certificate wins when both are sent; the check is for null only, so an empty string
        // still selects CertificateRaw.
        if (Certificate != null)
        {
            return UserCertificateInfoChoice.Certificate;
        }

        if (Thumbprint != null)
        {
            return UserCertificateInfoChoice.Thumbprint;
        }

        // None is returned when neither field was sent.
        return UserCertificateInfoChoice.None;
    }
}
