/*
 * Maps a superuser row to the Superuser domain object and builds its Certificate from the stored
 * thumbprint and raw data, with no modified date.
 */
using Archive.BE.Auth;
using Archive.DAL.Base.Entitys;

namespace Archive.DAL.Extensions;

internal static class SuperuserEntityExtensions
{
    internal static Superuser ToDomainObject(this SuperuserEntity superuserEntity)
    {
        return new Superuser()
        {
            Id = superuserEntity.Id,
            Name = superuserEntity.Name,
            Certificate = new Certificate(superuserEntity.Thumbprint, null, superuserEntity.CertificateRaw)
        };
    }
}
