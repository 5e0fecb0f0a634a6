/*
 * Declares the storage and source-system operations that callers use; UserBl implements it by
 * forwarding each one to the repository.
 */
using Archive.BE.Auth;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archive.BL.UserLogic
{
    public interface IUserBl
    {
        Task<int> AddStorageAsync(Storage st);
        Task<int> AddSourceSystemAsync(SourceSystem ss);
        Task UpdateSourceSystemAsync(int id, SourceSystem system);
        Task UpdateStorageAsync(int stId, Storage st);
        Task<List<StorageQuickLook>> GetStoragesAsync();
        Task<Storage> GetStorageAsync(int stId);
        /// <summary>
        /// The null default applies only when calling through this interface, since UserBl's method
        /// declares none.
        /// </summary>
        Task<List<SourceSystemQuickLook>> GetSourceSystemsAsync(List<int> stIds = null);
        Task<SourceSystem> GetSourceSystemAsync(int ssId);
        Task DeleteStorageAsync(int stId);
        Task DeleteSourceSystemAsync(int ssId, List<int> stIds);
    }
}
