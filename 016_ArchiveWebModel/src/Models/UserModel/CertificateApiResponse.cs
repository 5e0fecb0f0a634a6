using Archive.BE.Auth;

namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// Certificate API response model (the raw bytes are not returned).
/// </summary>
public class CertificateApiResponse
{
    /// <summary>
    /// Thumbprint.
    /// </summary>
    public string? Thumbprint { get; }

    /// <summary>
    /// Modified.
    /// </summary>
    public DateTime? Modified { get; }

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="certificate"></param>
    public CertificateApiResponse(Certificate certificate)
    {
        // A source system without a certificate gives an empty response.
        Thumbprint = certificate?.Thumbprint;
        Modified = certificate?.Modified;
    }
}
