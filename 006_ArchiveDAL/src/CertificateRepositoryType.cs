/*
 * Names the user and admin certificate repository kinds, starting at one, so zero is unnamed.
 */
namespace Archive.DAL;

public enum CertificateRepositoryType
{
    User = 1,
    Admin = 2
}
