/*
 * Builds a SourceSystem from a principal, copying the Id and Name of its SourceSystem and the
 * principal's own StorageClaims; a principal whose SourceSystem is null makes this throw.
 */
using Archive.BE.Auth;

namespace Archive.Web.Model.Extensions;

public static class ArchivePrincipalExtensions
{
    public static SourceSystem ToDomainObject(this ArchivePrincipal archivePrincipal)
    {
        return new SourceSystem()
        {
            Id = archivePrincipal.SourceSystem.Id,
            Name = archivePrincipal.SourceSystem.Name,
            StorageClaims = archivePrincipal.StorageClaims
        };
    }
}
