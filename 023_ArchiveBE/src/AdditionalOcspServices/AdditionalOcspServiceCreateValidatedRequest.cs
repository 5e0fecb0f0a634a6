/*
 * Holds the data for creating an additional OCSP service: issuer certificate CN, OCSP URL,
 * optional TSP URL, priority and optional user id, each set once by the constructor.
 */
namespace Archive.BE.AdditionalOcspServices;

public class AdditionalOcspServiceCreateValidatedRequest
{
    public string IssuerCertificateCn { get; }
    public Uri OcspUrl { get; }
    public Uri? TspUrl { get; }
    public int Priority { get; }
    public int? UserId { get; }

    /// <summary>
    /// The priority parameter comes before tspUrl, unlike the property order.
    /// </summary>
    public AdditionalOcspServiceCreateValidatedRequest(string issuerCertificateCn, Uri ocspUrl, int priority, Uri? tspUrl,
        int? userId)
    {
        IssuerCertificateCn = issuerCertificateCn;
        OcspUrl = ocspUrl;
        Priority = priority;
        TspUrl = tspUrl;
        UserId = userId;
    }
}
