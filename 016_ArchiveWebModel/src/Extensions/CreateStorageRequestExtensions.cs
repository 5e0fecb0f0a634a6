/*
 * Maps a storage creation request to a Storage in which only Name is set.
 */
using Archive.BE.Auth;
using Archive.Web.Model.Models.UserModel;

namespace Archive.Web.Model.Extensions;

public static class CreateStorageRequestExtensions
{
    public static Storage ToDomainObject(this StorageCreateApiRequest request)
    {
        return new Storage()
        {
            Name = request.Name,
        };
    }
}
