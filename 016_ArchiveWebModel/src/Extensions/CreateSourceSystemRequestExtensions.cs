/*
 * Maps a user creation request to a SourceSystem, building its Certificate from the thumbprint and
 * raw bytes with a null middle argument; StorageClaims stay null unless the request has them.
 */
using Archive.BE.Auth;
using Archive.Web.Model.Models.UserModel;

namespace Archive.Web.Model.Extensions;

public static class CreateSourceSystemRequestExtensions
{
    public static SourceSystem ToDomainObject(this UserCreateApiRequest request)
    {
        return new SourceSystem()
        {
            Name = request.Name,
            NotificationAddress = request.NotificationAddress,
            Certificate = new Certificate(request.Thumbprint, null, request.CertificateRaw),
            StorageClaims = request.StorageClaims?.ToDomainObject()
        };
    }
}
