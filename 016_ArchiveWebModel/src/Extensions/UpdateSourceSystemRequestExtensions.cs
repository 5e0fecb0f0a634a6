/*
 * Maps a user update request to a SourceSystem the same way as creation; Id is not set here, and
 * StorageClaims stay null when the request has none.
 */
using Archive.BE.Auth;
using Archive.Web.Model.Models.UserModel;

namespace Archive.Web.Model.Extensions;

public static class UpdateSourceSystemRequestExtensions
{
    public static SourceSystem ToDomainObject(this UserUpdateApiRequest request)
    {
        return new SourceSystem()
        {
            Name = request.Name,
            NotificationAddress = request.NotificationAddress,
            Certificate = new Certificate(request.Thumbprint, null, request.CertificateRaw),
            StorageClaims = request.StorageClaims?.ToDomainObject(),
        };
    }
}
