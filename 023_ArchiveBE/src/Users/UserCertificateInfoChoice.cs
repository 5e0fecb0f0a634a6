/*
 * None is 0 and so the default value; Certificate is 1 and Thumbprint is 2.
 */
namespace Archive.BE.Users;

public enum UserCertificateInfoChoice
{
    None = 0,
    Certificate,
    Thumbprint
}
