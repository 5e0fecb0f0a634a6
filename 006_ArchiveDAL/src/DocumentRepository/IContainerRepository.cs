/*
 * Declares the data-access contract for containers. It covers creating, updating, deleting and
 * querying containers along with their metadata key/value pairs, signatures, status and history
 * entries. Most members are asynchronous and take a container Guid. Many also take a nullable
 * source-system id. Status can be changed with or without a history record, and batch members move
 * containers from one given status to another.
 */
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.BE.RequestModels;
using Archive.BE.Signature;
using Archive.Enums;
using Microsoft.EntityFrameworkCore.Storage;

namespace Archive.DAL.DocumentRepository;

public interface IContainerRepository
{
    Task<int> GetCreatorIdAsync(Guid containerId, CancellationToken cancellationToken);

    Task AddContainerAsync(Container container);

    /// <summary>
    /// Null sourceSystemId and null newStatus are both allowed; newStatus is recorded only when the
    /// action changed the status.
    /// </summary>
    Task AddContainerHistoryAsync(Guid containerId, int? sourceSystemId, string action, string? actionDetails = null,
                                  DocumentEnums.ContainerStatus? newStatus = null);

    Task AddMetadataAsync(string key, string value, Guid containerId);

    /// <summary>
    /// Takes a Dictionary, so the keys passed in a single call are distinct.
    /// </summary>
    Task AddMetadataBulkAsync(Dictionary<string, string> metadatas, Guid containerId);

    Task DeleteMetadataAsync(string key, Guid containerId);

    Task UpdateMetadataAsync(string key, string value, Guid containerId);

    Task<bool> ExistsMetadataAsync(Guid containerId, string key);

    Task<bool> HasAnyContainers(int storageId, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike UpdateContainerStatusAsync, this variant also records history; the message defaults
    /// to an empty string rather than null.
    /// </summary>
    Task UpdateContainerStatusWithHistoryAsync(Guid containerId, DocumentEnums.ContainerStatus newStatus,
                                               string message = "");

    Task UpdateContainerStatusAsync(Guid containerId, DocumentEnums.ContainerStatus newStatus);

    Task UpdateContainerAsync(Container container, int? ssId);

    Task UpdateSignaturesAsync(Guid docId, List<Signature> newSigs);

    Task DeleteContainerAsync(Guid docId, int? ssId);

    Task<DocumentEnums.ContainerStatus> GetContainerStatusAsync(Guid id);

    /// <summary>
    /// Differs from the overload above by taking a cancellation token and returning
    /// ContainerStatusExt instead of the bare enum.
    /// </summary>
    Task<ContainerStatusExt> GetContainerStatusAsync(Guid id, CancellationToken cancellationToken);

    /// <summary>
    /// The nullable result leaves room for a signature id with no matching container.
    /// </summary>
    Task<Container?> GetContainerBySignatureIdOrDefaultAsync(long signatureId, CancellationToken cancellationToken);

    Task<Guid?> GetContainerIdBySignatureIdOrDefaultAsync(long signatureId, CancellationToken cancellationToken);

    Task RemoveSignatureFromContainerAsync(Guid containerId, long signatureId, int? sourceSystemId);

    /// <summary>
    /// Passing null for storageIds is allowed, since it is the default.
    /// </summary>
    Task<int> CountPending(List<int>? storageIds = null);

    Task<IEnumerable<ContainerQuickLook>> GetDocumentsAsync(ContainerSearch request);

    /// <summary>
    /// Takes the same ContainerSearch type as GetDocumentsAsync, so a listing and its count can
    /// share one filter.
    /// </summary>
    Task<long> CountContainersAsync(ContainerSearch request);

    Task<Container?> GetContainerOrDefaultAsync(Guid containerId);

    /// <summary>
    /// Returns a sequence, so one hash can match several containers.
    /// </summary>
    Task<IEnumerable<Container>> GetDocumentsAsync(byte[] hash);

    Task<List<ContainerMetadataView>> GetByMetadataAsync(string key, string value);

    Task<IEnumerable<Signature>> GetSignaturesAsync(Guid docId);

    Task<IEnumerable<ContainerHistoryItem>> GetDocumentHistoryAsync(Guid docId);

    Task<string?> GetNotificationAddressAsync(Guid docId);

    /// <summary>
    /// ignoreDeleted defaults to true, as it does for GetStorageQuickLookOrDefaultAsync.
    /// </summary>
    Task<int?> StorageIdOrDefaultAsync(Guid docId, bool ignoreDeleted = true);

    Task<StorageQuickLook?> GetStorageQuickLookOrDefaultAsync(Guid docId, bool ignoreDeleted = true);

    Task<int> GetUserIdAsync(Guid id);

    Task<bool> ExistsNotDeletedDocumentAsync(Guid docId, int? ssId, List<int>? stIds = null);

    /// <summary>
    /// This is the only synchronous member; it takes the status to move from, the status to move
    /// to, and an amount.
    /// </summary>
    IEnumerable<Guid> ReserveDocumentsAndGetIds(DocumentEnums.ContainerStatus oldStatus,
                                                DocumentEnums.ContainerStatus newStatus, int amount);

    Task CheckStatusAsync(int daysWindow, int containersAmount, DocumentEnums.ContainerStatus oldStatus,
                          DocumentEnums.ContainerStatus newStatus);

    Task ResetContainers(DocumentEnums.ContainerStatus oldStatus, DocumentEnums.ContainerStatus newStatus);
}
