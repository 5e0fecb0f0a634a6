/*
 * Validation helpers for incoming forms: existence checks for non-deleted storages and source
 * systems, a thumbprint check, and admin checks for a source system against one or several
 * storages. It also checks raw signature and document byte arrays, resolves a document's storage
 * id or quick look, and splits an attached signature into lists of signatures and documents.
 */
using Archive.BE.Auth;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archive.BL.FormValidationLogic;

public interface IFormValidationBl
{
    Task<bool> ExistNotDeletedStoragesAsync(List<int> stIds);
    Task<bool> ExistNotDeletedStoragesAsync(int stId);

    Task<bool> ExistsNotDeletedSourceSystemAsync(int ssId, List<int> stIds = null);

    Task<bool> ExistsThumbprint(string thumbprint);

    Task<bool> IsAdminSourceSystem(int ssId, int stId);

    Task<bool> IsAdminSourceSystem(int ssId, List<int> stIds);

    Task<bool> IsCades(List<byte[]> signatures);

    Task<bool> IsContainerValid(List<byte[]> signatures, List<byte[]> documents);

    /// <summary>
    /// ignoreDeleted defaults to true.
    /// </summary>
    Task<int?> GetStorageIdOrDefaultAsync(Guid docId, bool ignoreDeleted = true);

    /// <summary>
    /// isWriteOperation defaults to true, so callers must pass false explicitly for reads.
    /// </summary>
    Task<StorageQuickLook> GetStorageQuickLookOrDefaultAsync(Guid docId, bool isWriteOperation = true);
    Task<StorageQuickLook> GetStorageQuickLookOrDefaultAsync(int storageId);

    (List<byte[]> signatures, List<byte[]> documents) Detach(byte[] attachedSignature);

}
