/*
 * Validated input for updating a user by id: storage claims plus an optional name, notification
 * address, thumbprint and certificate, all stored as given with no checks here.
 * GetCertificateInfoChoice tells which certificate data was supplied.
 */
#region using...

using Archive.BE.Auth;
using Archive.Enums;

#endregion

namespace Archive.BE.Users;

public class UserUpdateValidatedRequest {
    public UserUpdateValidatedRequest(int                 id,
                                      List<StorageClaims> storageClaims,
                                      string?             name,
                                      string?             notificationAddress,
                                      string?             thumbprint,
                                      byte[]?             certificate) {
        Id                  = id;
        StorageClaims       = storageClaims;
        Name                = name;
        NotificationAddress = notificationAddress;
        Thumbprint          = thumbprint;
        Certificate         = certificate;
    }

    public int                  Id                  { get; }
    public List<StorageClaims> StorageClaims       { get; }
    public string?              Name                { get; }
    public string?              NotificationAddress { get; }
    public string?              Thumbprint          { get; }
    public byte[]?              Certificate         { get; }
    public UserCertificateInfoChoice GetCertificateInfoChoice() {
        // Any non-null certificate is chosen, even an empty array, unlike the create request,
        // which needs at least one byte. With neither value set, the result is None.
        if (Certificate is not null) return UserCertificateInfoChoice.Certificate;

        return Thumbprint is not null
            ? UserCertificateInfoChoice.Thumbprint
            : UserCertificateInfoChoice.None;
    }
}
