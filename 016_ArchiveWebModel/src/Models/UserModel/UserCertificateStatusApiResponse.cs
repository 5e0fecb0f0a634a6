/*
 * Certificate states returned to clients; Unknown is the first member, so it is the default value
 * 0.
 */
namespace Archive.Web.Model.Models.UserModel;

public enum UserCertificateStatusApiResponse
{
    Unknown,
    Valid,
    ExpiresSoon,
    Expired
}
