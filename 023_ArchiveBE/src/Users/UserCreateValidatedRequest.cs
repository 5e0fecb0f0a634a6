/*
 * Validated input for creating a user, with storage claims, a name, an optional notification
 * address and certificate data given as a thumbprint or a raw certificate. The constructor rejects
 * input that has neither. GetCertificateInfoChoice reports which of the two later code should use.
 */
#region using...

using Archive.BE.Auth;
using Archive.Enums;

#endregion

namespace Archive.BE.Users;

public class UserCreateValidatedRequest {
    public UserCreateValidatedRequest(List<StorageClaims> storageClaims,
                                      string              name,
                                      string?             notificationAddress,
                                      string?             thumbprint,
                                      byte[]?             certificate) {
        StorageClaims       = storageClaims;
        Name                = name;
        NotificationAddress = notificationAddress;

        // Throws only when the thumbprint is null, empty or whitespace and the certificate is null
        // or has zero bytes. For example, a blank thumbprint with a 10-byte certificate passes.
        switch (string.IsNullOrWhiteSpace(thumbprint)) {
            case true when certificate is null || certificate.Length == 0:
                throw new ArgumentException("No certificate information was passed");
        }

        Thumbprint  = thumbprint;
        Certificate = certificate;
    }

    public           List<StorageClaims> StorageClaims       { get; }
    public           string              Name                { get; }
    public           string?             NotificationAddress { get; }
    public           string?             Thumbprint          { get; }
    public           byte[]?             Certificate         { get; }
    public UserCertificateInfoChoice GetCertificateInfoChoice() {
        // A non-empty certificate takes precedence over the thumbprint.
        if (Certificate is { Length: > 0 }) return UserCertificateInfoChoice.Certificate;

        return Thumbprint is not null
            ? UserCertificateInfoChoice.Thumbprint
            : UserCertificateInfoChoice.None;
    }
}
