/*
 * Persists archive containers: it builds one from the digests embedded in its signatures or from a
 * single incoming hash, updates metadata and status, resets containers for reprocessing, deletes
 * them, and writes signed document bytes to a separate CA archive store. Container records live in
 * the repository. The CA store is reached through the database manager and a document manager
 * created per database context, and only when UseArchiveCa is enabled. Writing to the CA store
 * maps the container id string to the database used, and deletion looks up and removes that
 * mapping by the same key.
 */
using System.Linq;
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.BE.RequestModels;
using Archive.BL.Ca.Databases;
using Archive.BL.Ca.Databases.Models;
using Archive.BL.Ca.Documents.Models;
using Archive.Configuration.Options;
using Archive.Cryptography.CryptoServives;
using Archive.Cryptography.Helpers;
using Archive.Cryptography.Models;
using Archive.DAL.DocumentRepository;
using Archive.DAL.DocumentStore;
using Archive.Enums;
using static Archive.Enums.DocumentEnums;
using NortaVio.Archive.Base;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Archive.BL.DocumentLogic;

public class DocumentSavingBL : IDocumentSavingBL
{
    /// <summary>
    /// Container store used by every method except SaveToArchiveCaAsync; it is the only dependency
    /// needed when the CA subsystem is off.
    /// </summary>
    private readonly IContainerRepository _documentRepo;
    private readonly ILogger<DocumentSavingBL> _logger;
    /// <summary>
    /// Options snapshot taken once in the constructor; UseArchiveCa gates every CA code path, and
    /// MaxSmallFileSizeBytes sets the small-file cutoff.
    /// </summary>
    private readonly ArchiveCaOptions _archiveCaOptions;
    private readonly IDocumentManagerFactory _documentManagerFactory;
    private readonly IDatabaseManager _databaseManager;

    public DocumentSavingBL(IContainerRepository documentRepo,
        ILogger<DocumentSavingBL> logger,
        IOptions<ArchiveCaOptions> archiveCaOptions,
        IDatabaseManager? databaseManager = null,
        IDocumentManagerFactory? documentManagerFactory = null)
    {
        _documentRepo = documentRepo;
        _logger = logger;
        _archiveCaOptions = archiveCaOptions.Value;

        // The two CA dependencies are optional parameters and are demanded only when UseArchiveCa
        // is true; otherwise their fields stay null, which works because SaveToArchiveCaAsync and
        // DeleteAsync test the same flag before touching them.
        if (_archiveCaOptions.UseArchiveCa)
        {
            _databaseManager = databaseManager ?? throw new ArgumentNullException(nameof(databaseManager));
            _documentManagerFactory = documentManagerFactory ?? throw new ArgumentNullException(nameof(documentManagerFactory));
        }
    }

    /// <summary>
    /// Сохраняет контейнер в криптопро архиве.
    /// </summary>
    /// <param name="container">Контейнер.</param>
    /// <param name="userId">ИД пользователя, который выполняет запрос на сохранение контейнера.</param>
    /// <returns>ИД созданного контейнера.</returns>
    /// <exception cref="InvalidOperationException">Ошибка при сохранении контейнера.</exception>
    public async Task<Guid> SaveContainerAsync(Container container, int userId)
    {
        _logger.LogDebug("Начало создания контейнера с идентификатором {@containerId}.", container.Id);

        // Each signature contributes one hash, appended in signature order to whatever Hashes
        // already holds; any failure aborts the whole save before anything reaches the repository.
        foreach (var signature in container.Signatures)
        {
            // Загрузить хэш из ПЭП
            var extractionResults = CryptoHelper.GetSignedDocumentHash(signature);
            if (extractionResults.IsErr)
            {
                throw new InvalidOperationException("Unable to extract hash from signature.");
            }

            // Only the first extracted result is used; an error in it is treated as a missing
            // message digest.
            var hashResult = extractionResults.Value.First();
            if (hashResult.IsErr)
            {
                throw new InvalidOperationException("Message digest not found in signature.");
            }

            // Сохранить хэш
            container.Hashes.Add(hashResult.Value.Raw);
        }

        // DateTime.Now is read separately for the two dates, so they can differ by a few ticks,
        // and both are in server local time.
        container.ISCreateDate = DateTime.Now;
        container.SourceSystem = new SourceSystemQuickLook { Id = userId };
        container.ModifiedDate = DateTime.Now;

        // The container is persisted only after all hashes are collected; the returned Id is read
        // from the container after this call.
        await _documentRepo.AddContainerAsync(container);

        _logger.LogInformation("Создан контейнер с идентификатором {@containerId}.", container.Id);
        return container.Id;
    }

    /// <summary>
    /// Сохраняет подписанный документ в подсистеме Архив УЦ.
    /// </summary>
    /// <param name="request">Модель запроса, содержащая информацию о контейнере и исходящем документе.</param>
    /// <exception cref="InvalidOperationException">Подсистема Архив УЦ не активна ({@archiveCaOptions} = false).</exception>
    public async Task SaveToArchiveCaAsync(SaveDocumentRequest request)
    {
        _logger.LogDebug("Начало cохранения в Архив УЦ подписанного документа из контейнера с идентификатором {@containerId}.", request.ContainerId);

        // Checked before any CA dependency is used, since those fields are null when the subsystem
        // is off.
        if (!_archiveCaOptions.UseArchiveCa)
        {
            _logger.LogError("Не удалось сохранить подписанный документ из контейнера с идентификатором {@containerId}, " +
                "так как подсистема Архив УЦ не активна ({@UseArchiveCa} = false).",
                request.ContainerId,
                nameof(ArchiveCaOptions.UseArchiveCa));
            throw new InvalidOperationException("Подсистема Архив УЦ не активна.");
        }

        // The context comes from whichever database the manager reports as active; it is disposed
        // when the method returns, after the document manager is finished with it.
        using var documentStoreContext = await _databaseManager.GetActiveDbContextOrDefaultAsync();
        var documentManager = _documentManagerFactory.CreateDocumentManager(documentStoreContext);

        using (var ms = new MemoryStream(request.Content))
        {
            // SmallFile uses a strict less-than: with a limit of 1000, a 999-byte document counts
            // as small, while a 1000-byte one does not.
            var addRequest = new DocumentAddRequest
            {
                ContainerId = request.ContainerId,
                SmallFile = request.Content.Length < _archiveCaOptions.MaxSmallFileSizeBytes,
                ContentStream = ms,
                PluginName = request.PluginName
            };

            await documentManager.WriteDocumentAsync(addRequest);

            // After writing, the database that received the document is resolved to its link
            // record, and the container id string is mapped to that record's Id; DeleteAsync later
            // finds the store by the same string key.
            var documentDatabaseId = await documentManager.GetDatabaseIdAsync();
            var documentDatabase = await _databaseManager.GetDbLinkAsync(documentDatabaseId);

            await _databaseManager.AddDocumentDatabaseAsync(request.ContainerId.ToString(), documentDatabase.Id);
        }

        _logger.LogInformation("Подписанный документ из контейнера с идентификатором {@containerId} сохранён в Архив УЦ.", request.ContainerId);
    }

    /// <summary>
    /// Сохраняет входящий хэш.
    /// </summary>
    /// <param name="container">Контейнер, содержащий хэш-значения.</param>
    /// <param name="ss">Система-источник.</param>
    /// <returns>ИД созданного контейнера.</returns>
    public async Task<Guid> SaveIncomeHashAsync(Container container, SourceSystem ss)
    {
        _logger.LogDebug("Начало cохранения в Архив УЦ подписанного документа из контейнера с идентификатором {@containerId}.", container.Id);

        // Expects at least one incoming hash; only the first is kept and copied once per
        // signature, so one hash and three signatures give three identical entries, and zero
        // signatures leave Hashes empty.
        var hash = container.Hashes[0];
        container.Hashes.Clear();

        for (var i = 0; i < container.Signatures.Count; i++)
        {
            container.Hashes.Add(hash);
        }

        container.ISCreateDate = DateTime.Now;
        container.SourceSystem = new SourceSystemQuickLook { Id = ss.Id };

        await _documentRepo.AddContainerAsync(container);

        _logger.LogInformation("Создан контейнер с идентификатором {@containerId} по хэш-значению.", container.Id);
        return container.Id;
    }

    /// <summary>
    /// Обновить документ.
    /// </summary>
    /// <param name="id">Идентификатор документа.</param>
    /// <param name="container">Контейнер документа.</param>
    /// <param name="ssId">Идентификатор пользователя.</param>
    public async Task UpdateDocumentAsync(Guid id, Container container, int? ssId)
    {
        _logger.LogDebug("Начало обновления параметров контейнера с идентификатором {@id}.", id);

        // The id argument overwrites any Id already on the container, so the update targets the
        // given document.
        container.Id = id;
        await _documentRepo.UpdateContainerAsync(container, ssId);

        _logger.LogInformation("Параметры контейнера с идентификатором {@id} обновлены.", id);
    }

    /// <summary>
    /// Сохраняет новый статус и добавляет запись в истории для контейнера с указанным GUID.
    /// </summary>
    /// <param name="docId">Идентификатор контейнера.</param>
    /// <param name="ssId">Идентификатор пользователя, выставившего статус.</param>
    /// <param name="newStatus">Новый статус контейнера.</param>
    public async Task ForceUpdateDocumentAsync(Guid docId, int? ssId, ContainerStatus newStatus)
    {
        // The status change and the history entry are two separate repository calls; if the second
        // fails, the new status stays without its history record.
        await _documentRepo.UpdateContainerStatusAsync(docId, newStatus);
        await _documentRepo.AddContainerHistoryAsync(docId, ssId, "Изменён статус контейнера", "Статус изменён пользователем вручную.", newStatus);
    }

    /// <summary>
    /// "Удаляет" контейнер из КриптоПро Архива.
    /// Если существует контейнер в подсистеме Архив, то удаляет из него контейнер.
    /// Иначе, возвращается управление без ошибки.
    /// </summary>
    /// <param name="containerId">ИД контейнера.</param>
    /// <param name="sourceSystemId">ИД системы-источника.</param>
    public async Task DeleteAsync(Guid containerId, int? sourceSystemId)
    {
        _logger.LogDebug("Начало удаления контейнера с идентификатором {@containerId} из КриптоПро Архив", containerId);
        // The repository delete runs first and unconditionally, so a later failure in the CA part
        // leaves the container already removed from the main store.
        await _documentRepo.DeleteContainerAsync(containerId, sourceSystemId);
        _logger.LogInformation("Контейнер с идентификатором {@containerId} удалён из КриптоПро Архив пользователем с идентификатором {@sourceSystemId}.", containerId, sourceSystemId);

        if (_archiveCaOptions.UseArchiveCa)
        {
            _logger.LogDebug("Начало удаления контейнера с идентификатором {@containerId} из подсистемы Архив УЦ.", containerId);

            using var documentStoreContext = await _databaseManager.GetDocumentDbContextOrDefaultAsync(containerId.ToString());

            // A null context means no CA database is mapped for this container, which is a normal
            // outcome rather than an error.
            if (documentStoreContext is null)
            {
                _logger.LogDebug("Контейнер с идентификатором {@containerId} не содержится в подсистеме Архив УЦ.", containerId);
                return;
            }

            var documentManager = _documentManagerFactory.CreateDocumentManager(documentStoreContext);
            var documentInfo = await documentManager.GetDocumentInfoAsync(containerId.ToString());

            // The document and its database mapping are removed only when the store still reports
            // the document; if it is absent, the mapping is left as is and the completion log
            // still runs.
            if (documentInfo is not null)
            {
                await documentManager.DeleteDocumentAsync(containerId.ToString());
                await _databaseManager.DeleteDocumentDatabaseAsync(containerId.ToString());
            }

            _logger.LogInformation("Контейнер с идентификатором {@containerId} удалён из подсистемы Архив УЦ " +
                "пользователем с идентификатором {@sourceSystemId}.",
                containerId,
                sourceSystemId);
        }
    }

    /// <summary>
    /// Обновляет статус контейнера на код обработки.
    /// </summary>
    /// <param name="containerid">ИД контейнера.</param>
    /// <param name="ssId">ИД пользователя.</param>
    public async Task RetryDocumentProcessingAsync(Guid containerid, int? ssId)
    {
        _logger.LogDebug("Начало отправки контейнера с идентификатором {@containerId} на повторную обработку.", containerid);

        // Retry means resetting the status to Uploaded and recording a history entry with no
        // details text.
        await _documentRepo.UpdateContainerStatusAsync(containerid, ContainerStatus.Uploaded);
        await _documentRepo.AddContainerHistoryAsync(containerid, ssId, "Отправлен на повторную обработку", null, ContainerStatus.Uploaded);
        _logger.LogInformation("Контейнер с идентификатором {@containerId} отправлен на повторную обработку.", containerid);
    }

    public async Task RetryDocumentProcessingAsync(Filters filters, int? ssId)
    {
        _logger.LogDebug("Начало отправки контейнеров, удовлетворяющих фильтрам {@filters} " +
            "на повторную обработку пользователем с идентификатором {@sourceSystemId}.",
            filters.ToStringJson(),
            ssId);

        // Int32.MaxValue as the page size requests every matching container in a single page.
        var documents = await _documentRepo.GetDocumentsAsync(
            new ContainerSearch { Filters = filters, PageSize = Int32.MaxValue });

        // Containers are reset one at a time through the single-id overload; a failure stops the
        // loop and leaves the earlier containers already reset.
        foreach (var documentId in documents.ToList().Select(d => d.Id))
        {
            _logger.LogDebug("Начало отправки на повторную обработку контейнера с идентификатором {@containerId} пользователем {@sourceSystemId}", documentId, ssId);
            await RetryDocumentProcessingAsync(documentId, ssId);
        }

        _logger.LogInformation("Контейнеры, удовлетворяющие фильтрам {@filters} отправлены на повторную обработку пользователем с идентификатором {@sourceSystemId}",
            filters.ToStringJson(),
            ssId);
    }

    /// <summary>
    /// Passes the optional storage id list straight to the repository, null included.
    /// </summary>
    public async Task<int> CountPending(List<int>? storageIds = null)
    {
        return await _documentRepo.CountPending(storageIds);
    }
}
