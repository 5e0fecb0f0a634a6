using Archive.BE.File;
using Archive.BE.Auth;
using Archive.BE.RequestModels;
using Archive.Enums;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;
using Archive.BE.Signature;
using NortaVio.Archive.Base;
using static Archive.Enums.DocumentEnums;

namespace Archive.BL.DocumentLogic
{
    /// <summary>
    /// Интерфейс сервиса документов.
    /// </summary>
    public interface IDocumentService
    {
        /// <summary>
        /// Метод получает SourceSystem id, source system container id и текущий статус для указанного документа.
        /// </summary>
        /// <param name="containerId">Идентификатор контейнера.</param>
        /// <param name="cancellationToken">Токен отмены.</param>
        /// <exception cref="OperationCanceledException">Запрос на отмену операции получением статуса.</exception>
        Task<ContainerStatusExt> GetContainerStatusAsync(Guid containerId, CancellationToken cancellationToken);

        /// <inheritdoc cref="SaveContainerAsync"/>
        Task<Guid> SaveContainerAsync(Container doc, int ssId);

        /// <inheritdoc cref="SaveIncomeHashAsync"/>
        Task<Guid> SaveIncomeHashAsync(Container doc, SourceSystem ss);

        /// <inheritdoc cref="SaveToArchiveCaAsync"/>
        Task SaveToArchiveCaAsync(SaveDocumentRequest request);

        /// <inheritdoc cref="UpdateDocumentAsync"/>
        Task UpdateDocumentAsync(Guid docId, Container doc, int? ssId);

        /// <inheritdoc cref="ForceUpdateDocumentAsync"/>
        Task ForceUpdateDocumentAsync(Guid docId, int? ssId, ContainerStatus newStatus);

        /// <inheritdoc cref="DeleteAsync"/>
        Task DeleteAsync(Guid docId, int? ssId);

        /// <inheritdoc cref="RetryDocumentProcessingAsync(Guid, int?)"/>
        Task RetryDocumentProcessingAsync(Guid docId, int? ssId);

        /// <inheritdoc cref="RetryDocumentProcessingAsync(Filters, int?)"/>
        Task RetryDocumentProcessingAsync(Filters filters, int? ssId);

        /// <inheritdoc cref="CountPending"/>
        Task<int> CountPending(List<int>? storageIds = null);

        Task<Result<NortaVio.Archive.Base.Unit, SignatureCode>> DeleteSignatureAsync(long signatureId, int? sourceSystemId, CancellationToken cancellationToken);
        Task<Guid?> GetContainerIdBySignatureIdAsync(long signatureId, CancellationToken cancellationToken);
    }
    public enum SignatureCode
    {
        LastSignatureDeletionError = 1,
        SignatureInUseError = 2,
    }
}
