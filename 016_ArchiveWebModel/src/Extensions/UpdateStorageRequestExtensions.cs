/*
 * Maps a storage update request to a Storage in which only Name is set.
 */
using Archive.BE.Auth;
using Archive.Web.Model.Models.UserModel;

namespace Archive.Web.Model.Extensions;

public static class UpdateStorageRequestExtensions
{
    public static Storage ToDomainObject(this StorageUpdateApiRequest request)
    {
        return new Storage()
        {
            Name = request.Name,
        };
    }
}
