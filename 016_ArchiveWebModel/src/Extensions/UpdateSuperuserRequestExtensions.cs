/*
 * Maps a superuser update request to a Superuser whose only field is a Certificate built from the
 * thumbprint and raw bytes.
 */
using Archive.BE.Auth;
using Archive.Web.Model.Models.UserModel;

namespace Archive.Web.Model.Extensions;

public static class UpdateSuperuserRequestExtensions
{
    public static Superuser ToDomainObject(this SuperuserUpdateApiRequest request)
    {
        return new Superuser()
        {
            Certificate = new Certificate(request.Thumbprint, null, request.CertificateRaw)
        };
    }
}
