/*
 * Manages the lifecycle of signed-document containers. It stores new containers in the container
 * repository, filling their hash list either from the signatures or from one incoming hash. When
 * UseArchiveCa is set, it also writes the signed content into the Архив УЦ subsystem, and removes
 * it from there. It resolves a database context through _databaseManager and works on it through a
 * manager from _documentManagerFactory. Those two dependencies exist only when UseArchiveCa is
 * set, so every method that uses them checks the option first. Status changes and retries are
 * recorded as a status update followed by a history entry.
 */
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.BE.RequestModels;
using Archive.BE.Signature;
using Archive.BL.Ca.Databases;
using Archive.BL.Ca.Databases.Models;
using Archive.BL.Ca.Documents;
using Archive.Configuration.Options;
using Archive.Cryptography;
using Archive.Cryptography.Helpers;
using Archive.Cryptography.Models;
using Archive.Cryptography.SignatureEnhance;
using Archive.DAL.DocumentRepository;
using Archive.DAL.DocumentStore;
using Archive.Enums;
using Archive.Helpers;
using NortaVio.Archive.Base;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using static Archive.Cryptography.Models.EnhanceModels;
using static Archive.Enums.DocumentEnums;

namespace Archive.BL.DocumentLogic
{
    /// <summary>
    /// Сервис документов.
    /// </summary>
    public class DocumentService : IDocumentService
    {
        private readonly IContainerRepository _containerRepository;
        private readonly ILogger<DocumentService> _logger;
        private readonly ArchiveCaOptions _archiveCaOptions;
        /// <summary>
        /// This field and _databaseManager are assigned only in the constructor branch taken when
        /// UseArchiveCa is true; otherwise they stay unassigned even if arguments were passed.
        /// </summary>
        private readonly IDocumentManagerFactory _documentManagerFactory;
        private readonly IDatabaseManager _databaseManager;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="DocumentService"/>.
        /// </summary>
        /// <param name="containerRepository">Репозиторий контейнеров.</param>
        /// <param name="logger">Сервис протоколирования событий сервиса документов.</param>
        /// <param name="archiveCaOptions">Параметры подсистемы Архив УЦ.</param>
        /// <param name="databaseManager">Менеджер БД.</param>
        /// <param name="documentManagerFactory">Фабрика менеджеров документов.</param>
        public DocumentService(
           IContainerRepository containerRepository,
           ILogger<DocumentService> logger,
           IOptions<ArchiveCaOptions> archiveCaOptions,
           IDatabaseManager? databaseManager = null,
           IDocumentManagerFactory? documentManagerFactory = null)
        {
            _containerRepository = containerRepository;
            _logger = logger;
            _archiveCaOptions = archiveCaOptions.Value;

            // With the subsystem on, both optional dependencies become mandatory and a missing one
            // throws ArgumentNullException at construction. With it off, they are ignored.
            if (_archiveCaOptions.UseArchiveCa)
            {
                _databaseManager = databaseManager ?? throw new ArgumentNullException(nameof(databaseManager));
                _documentManagerFactory = documentManagerFactory ?? throw new ArgumentNullException(nameof(documentManagerFactory));
            }
        }

        /// <inheritdoc />
        public async Task<Guid> SaveContainerAsync(Container container, int userId)
        {
            _logger.LogDebug("Начало создания контейнера с идентификатором {@containerId}.", container.Id);

            // Hashes gets exactly one new entry per signature, in signature order, appended after
            // any existing entries. A signature whose hash cannot be extracted throws before the
            // repository is called, so nothing is stored.
            foreach (var signature in container.Signatures)
            {
                var extractionResult = CryptoHelper.GetSignedDocumentHash(signature);
                if (extractionResult.IsErr)
                {
                    throw new InvalidOperationException("Unable to extract hash from signature.");
                }

                // Only the first element of the extraction result is used. If the sequence is
                // empty, LINQ First throws InvalidOperationException.
                var messageDigestResult = extractionResult.Value.First();
                if (messageDigestResult.IsErr)
                {
                    throw new InvalidOperationException("Message digest not found in signature.");
                }

                container.Hashes.Add(messageDigestResult.Value.Raw);
            }

            // Both timestamps use local time. The source system is an object carrying only the
            // caller's user id.
            container.ISCreateDate = DateTime.Now;
            container.SourceSystem = new SourceSystemQuickLook() { Id = userId };
            container.ModifiedDate = DateTime.Now;

            await _containerRepository.AddContainerAsync(container);

            _logger.LogInformation("Создан контейнер с идентификатором {@containerId}.", container.Id);

            return container.Id;
        }

        /// <inheritdoc />
        public async Task SaveToArchiveCaAsync(SaveDocumentRequest request)
        {
            _logger.LogDebug("Начало cохранения в Архив УЦ подписанного документа из контейнера с идентификатором {@containerId}.",
                request.ContainerId);

            // Without this guard, the calls below would use _databaseManager and
            // _documentManagerFactory, which are unassigned when the subsystem is off.
            if (!_archiveCaOptions.UseArchiveCa)
            {
                _logger.LogError("Не удалось сохранить подписанный документ из контейнера с идентификатором {@containerId}, " +
                    "так как подсистема Архив УЦ не активна ({@UseArchiveCa} = false).",
                    request.ContainerId, nameof(_archiveCaOptions.UseArchiveCa));
                throw new InvalidOperationException("Подсистема Архив УЦ не активна.");
            }

            // The context is disposed when the method returns, after the document manager built on
            // it has finished every call.
            using var documentStoreContext = await _databaseManager.GetActiveDbContextOrDefaultAsync();
            var documentManager = _documentManagerFactory.CreateDocumentManager(documentStoreContext);

            // The stream wraps request.Content and is disposed only after the database mapping
            // below is recorded.
            using (var ms = new MemoryStream(request.Content))
            {
                // SmallFile uses a strict less-than comparison. With MaxSmallFileSizeBytes = 1024,
                // a 1023-byte document is small and a 1024-byte one is not.
                var documentAddRequest = new Archive.BL.Ca.Documents.Models.DocumentAddRequest()
                {
                    ContainerId = request.ContainerId,
                    SmallFile = request.Content.Length < _archiveCaOptions.MaxSmallFileSizeBytes,
                    ContentStream = ms,
                    PluginName = request.PluginName,
                };

                // The order matters. The document is written first, then the manager reports which
                // database received it. That id is resolved to a link, and the link is recorded
                // against the container id string, which DeleteAsync later uses to find the
                // document.
                await documentManager.WriteDocumentAsync(documentAddRequest);

                var databaseId = await documentManager.GetDatabaseIdAsync();

                var dbLink = await _databaseManager.GetDbLinkAsync(databaseId);

                await _databaseManager.AddDocumentDatabaseAsync(request.ContainerId.ToString(), dbLink.Id);
            }

            _logger.LogInformation("Подписанный документ из контейнера с идентификатором {@containerId} сохранён в Архив УЦ.", request.ContainerId);
        }

        /// <inheritdoc />
        public async Task<Guid> SaveIncomeHashAsync(Container container, SourceSystem ss)
        {
            _logger.LogDebug("Начало cохранения в Архив УЦ подписанного документа из контейнера с идентификатором {@containerId}.", container.Id);

            // At least one hash must already be present. Only the first one is kept and copied
            // once per signature. For example, Hashes [h1, h2] with three signatures becomes [h1,
            // h1, h1]. With zero signatures, Hashes ends up empty.
            var savedHash = container.Hashes[0];
            container.Hashes.Clear();
            for (int i = 0; i < container.Signatures.Count; i++)
            {
                container.Hashes.Add(savedHash);
            }

            // Unlike SaveContainerAsync, ModifiedDate is not set here, and the source system id
            // comes from the passed SourceSystem.
            container.ISCreateDate = DateTime.Now;
            container.SourceSystem = new SourceSystemQuickLook() { Id = ss.Id };
            await _containerRepository.AddContainerAsync(container);

            _logger.LogInformation("Создан контейнер с идентификатором {@containerId} по хэш-значению.", container.Id);

            return container.Id;
        }

        /// <inheritdoc />
        public async Task UpdateDocumentAsync(Guid id, Container container, int? ssId)
        {
            _logger.LogDebug("Начало обновления параметров контейнера с идентификатором {@id}.", id);

            // The id argument overwrites whatever Id the incoming container carries, so the
            // caller's id decides which record is updated.
            container.Id = id;
            await _containerRepository.UpdateContainerAsync(container, ssId);

            _logger.LogInformation("Параметры контейнера с идентификатором {@id} обновлены.", id);
        }

        /// <inheritdoc />
        public async Task ForceUpdateDocumentAsync(Guid docId, int? ssId, ContainerStatus newStatus)
        {
            // The status is changed first and the history entry is written after it. The history
            // text marks the change as manual.
            await _containerRepository.UpdateContainerStatusAsync(docId, newStatus);
            await _containerRepository.AddContainerHistoryAsync(docId, ssId, "Изменён статус контейнера", "Статус изменён пользователем вручную.", newStatus);
        }

        public async Task DeleteAsync(Guid containerId, int? sourceSystemId)
        {
            _logger.LogDebug("Начало удаления контейнера с идентификатором {@containerId} из ValdeTra Архив", containerId);
            // The container is removed from the main repository before the subsystem is touched.
            // If the subsystem steps throw, the main deletion has already happened.
            await _containerRepository.DeleteContainerAsync(containerId, sourceSystemId);
            _logger.LogInformation("Контейнер с идентификатором {@containerId} удалён из ValdeTra Архив пользователем с идентификатором {@sourceSystemId}.", containerId, sourceSystemId);

            if (_archiveCaOptions.UseArchiveCa)
            {
                _logger.LogDebug("Начало удаления контейнера с идентификатором {@containerId} из подсистемы Архив УЦ.", containerId);

                // The lookup goes by container id string. A null context means no database mapping
                // exists for this container, so there is nothing more to delete.
                using var documentStoreContext = await _databaseManager.GetDocumentDbContextOrDefaultAsync(containerId.ToString());
                if (documentStoreContext == null)
                {
                    // Не требуется удалять документ, так как он отсутствует в подсистеме Архив УЦ.
                    _logger.LogDebug("Контейнер с идентификатором {@containerId} не содержится в подсистеме Архив УЦ.", containerId);
                    return;
                }

                var documentManager = _documentManagerFactory.CreateDocumentManager(documentStoreContext);

                var documentInfo = await documentManager.GetDocumentInfoAsync(containerId.ToString());
                // The document and its database mapping are deleted only if the document manager
                // still knows the document. The closing log line is written in either case.
                if (documentInfo != null)
                {
                    await documentManager.DeleteDocumentAsync(containerId.ToString());
                    await _databaseManager.DeleteDocumentDatabaseAsync(containerId.ToString());
                }

                _logger.LogInformation("Контейнер с идентификатором {@containerId} удалён из подсистемы Архив УЦ пользователем с идентификатором {@sourceSystemId}.", containerId, sourceSystemId);
            }
        }

        public async Task RetryDocumentProcessingAsync(Guid containerid, int? ssId)
        {
            _logger.LogDebug("Начало отправки контейнера с идентификатором {@containerId} на повторную обработку.", containerid);
            // A retry resets the status to Uploaded and records a history entry with no detail
            // text.
            await _containerRepository.UpdateContainerStatusAsync(containerid, ContainerStatus.Uploaded);
            await _containerRepository.AddContainerHistoryAsync(containerid, ssId, "Отправлен на повторную обработку", null, ContainerStatus.Uploaded);
            _logger.LogInformation("Контейнер с идентификатором {@containerId} отправлен на повторную обработку.", containerid);
        }

        public async Task RetryDocumentProcessingAsync(Filters filters, int? ssId)
        {
            _logger.LogDebug("Начало отправки контейнеров, удовлетворяющих фильтрам {@filters} на повторную обработку пользователем с идентификатором {@sourceSystemId}.", filters.ToStringJson(), ssId);
            // A page size of int.MaxValue fetches all matching containers in a single page.
            var documents = await _containerRepository.GetDocumentsAsync(new ContainerSearch() { Filters = filters, PageSize = int.MaxValue });
            var containers = documents.ToList().Select(d => d.Id).ToList();
            // Containers are retried one at a time. If one retry throws, the rest are not sent,
            // while those already processed keep their Uploaded status.
            foreach (var containerid in containers)
            {
                _logger.LogDebug("Начало отправки на повторную обработку контейнера с идентификатором {@containerId} пользователем {@sourceSystemId}", containerid, ssId);
                await RetryDocumentProcessingAsync(containerid, ssId);
            }
            _logger.LogInformation("Контейнеры, удовлетворяющие фильтрам {@filters} отправлены на повторную обработку пользователем с идентификатором {@sourceSystemId}", filters.ToStringJson(), ssId);
        }

        /// <summary>
        /// Метод, получающий количество контейнеров в процессе обработки.
        /// </summary>
        public async Task<int> CountPending(List<int>? storageIds = null)
        {
            // storageIds, including null, is passed to the repository unchanged.
            return await _containerRepository.CountPending(storageIds);
        }

        public async Task<Result<NortaVio.Archive.Base.Unit, SignatureCode>> DeleteSignatureAsync(long signatureId, int? sourceSystemId, CancellationToken cancellationToken) 
        {
            var container = await _containerRepository.GetContainerBySignatureIdOrDefaultAsync(signatureId, cancellationToken);
            // The hash count stands for the number of signatures. With one or none left, the
            // deletion is refused with LastSignatureDeletionError.
            var hashamount = container.Hashes.Count;
            if (hashamount <= 1) return Result.Err<NortaVio.Archive.Base.Unit, SignatureCode>(SignatureCode.LastSignatureDeletionError);
            // This check runs after the count check. A container in Processing with a single hash
            // therefore gets LastSignatureDeletionError, not SignatureInUseError.
            if (container.Status == ContainerStatus.Processing || container.Status == ContainerStatus.AwaitingSignature) return Result.Err<NortaVio.Archive.Base.Unit, SignatureCode>(SignatureCode.SignatureInUseError);
            await _containerRepository.RemoveSignatureFromContainerAsync(container.Id, signatureId, sourceSystemId);
            // Success carries no value, only the default Unit.
            return Result.Ok<NortaVio.Archive.Base.Unit, SignatureCode>(default(NortaVio.Archive.Base.Unit));
        }

        public async Task<Guid?> GetContainerIdBySignatureIdAsync(long signatureId, CancellationToken cancellationToken) 
        {
           // The repository's result is returned as is, including a null id.
           return await _containerRepository.GetContainerIdBySignatureIdOrDefaultAsync(signatureId, cancellationToken);
        }

        public async Task<ContainerStatusExt> GetContainerStatusAsync(Guid containerId, CancellationToken cancellationToken) 
        {
           // The repository's status result is returned unchanged, and the cancellation token is
           // passed straight through to it.
           return await _containerRepository.GetContainerStatusAsync(containerId, cancellationToken);
        }
    }
}
