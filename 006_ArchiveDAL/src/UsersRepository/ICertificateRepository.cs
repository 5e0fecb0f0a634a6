/*
 * Looks up a source system or a superuser by certificate thumbprint; both results are nullable.
 */
using Archive.BE.Auth;

namespace Archive.DAL.UsersRepository;

public interface ICertificateRepository
{
    Task<SourceSystem?> GetUserOrDefaultByThumbprintAsync(string thumbprint);
    Task<Superuser?> GetSuperuserAsync(string thumbprint);
}
