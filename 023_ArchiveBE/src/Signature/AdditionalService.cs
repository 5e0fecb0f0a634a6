/*
 * Settings for an additional OCSP service and an optional TSP service tied to an issuer CN, with a
 * priority and an optional user id.
 */
using NortaVio.Archive.Base;

namespace Archive.BE.Signature;

public class AdditionalService {
    public required Guid                Id       { get; set; }
    public required string              IssuerCn { get; set; }
    public required Uri                 OcspUrl  { get; set; }
    public required Option<Uri>         TspUrl   { get; set; }
    public required DateTimeOffset      Modified { get; set; }
    public required int                 Priority { get; set; }
    public required Option<int>         UserId   { get; set; }

    /// <summary>
    /// Every setter stamps Modified with the current UTC time. Null URLs and null CNs are rejected
    /// here with ArgumentNullException before anything changes.
    /// </summary>
    public void SetOcspUrl(Uri ocspUrl) {
        if (ocspUrl is null) throw new ArgumentNullException(nameof(ocspUrl), "Unable to set additional OCSP service URL to null.");
        OcspUrl      = ocspUrl;
        Modified     = DateTimeOffset.UtcNow;
    }
    
    public void SetTspUrl(Uri tspUrl) {
        // Unlike the OCSP URL, a null TSP URL is accepted and is passed through
        // Option.FromNullable.
        TspUrl       = Option.FromNullable(tspUrl);
        Modified     = DateTimeOffset.UtcNow;
    }
    
    public void SetPriority(int priority) {
        // Any integer is accepted; no range is checked.
        Priority = priority;
        Modified = DateTimeOffset.UtcNow;
    }
    
    public void SetIssuerCertificateCn(string issuerCn) {
        if (issuerCn is null) throw new ArgumentNullException(nameof(issuerCn), "Unable to set issuer certificate CN to null.");
        IssuerCn = issuerCn;
        Modified = DateTimeOffset.UtcNow;
    }
}
