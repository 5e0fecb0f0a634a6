/*
 * Declares persistence for superusers, storages and source systems, covering add, update, delete,
 * listing and existence checks. Storages and source systems use int ids, and several members take
 * a list of storage ids alongside the request.
 */
using Archive.BE.Auth;

namespace Archive.DAL.UsersRepository;

public interface IUserRepository
{
    Task<bool> ExistsNotDeletedUserInManageableAsync(int userId, List<int> manageable, CancellationToken cancellationToken);
    Task<List<Superuser>> GetSuperusersAsync();
    Task<Superuser?> GetSuperuserAsync(int id);
    /// <summary>
    /// Builds a superuser from a name and a thumbprint and returns an int.
    /// </summary>
    Task<int> AddSuperuserAsync(string name, string thumbprint);
    Task UpdateSuperuserAsync(Superuser superuser);
    Task DeleteSuperuserAsync(int id);
    Task<bool> ExistsSuperuserAsync(int id);
    Task<StorageQuickLook?> GetStorageQuickLookAsync(int storageId, CancellationToken cancellationToken);
    Task<int> AddStorageAsync(Storage storage);
    /// <summary>
    /// Adds a storage together with a source system in one call and accepts a cancellation token.
    /// </summary>
    Task<int> AddStorageWithUserAsync(Storage storage, SourceSystemQuickLook user,  CancellationToken cancellationToken);
    Task<int> AddSourceSystemAsync(SourceSystem user);
    Task UpdateStorageAsync(Storage storage);
    Task UpdateSourceSystemAsync(SourceSystem user);
    Task<List<StorageQuickLook>> GetStoragesAsync();
    Task<Storage?> GetStorageOrDefaultAsync(int storageId);
    Task<List<SourceSystemQuickLook>> GetSourceSystemsAsync(List<int> storageIds);
    Task<SourceSystem?> GetSourceSystemOrDefaultAsync(int userId);
    Task<string?> GetNotificationAddressOrDefaultAsync(int userId);
    Task DeleteStorageAsync(int storageId);
    /// <summary>
    /// Takes storage ids together with the user id.
    /// </summary>
    Task DeleteSourceSystemAsync(int userId, List<int> storageIds);
    Task<bool> ExistNotDeletedStoragesAsync(List<int> storageIds);
    Task<bool> ExistsNotDeletedSourceSystemAsync(int userId, List<int> storageId);
    Task<bool> ExistsThumbprint(string thumbprint);
    /// <summary>
    /// ignoreDeleted defaults to true.
    /// </summary>
    Task<bool> ExistsStorageAsync(int storageId, bool ignoreDeleted = true);
}
