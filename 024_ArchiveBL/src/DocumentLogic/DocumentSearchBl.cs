using Archive.BE.File;
using Archive.BE.RequestModels;
using Archive.BE.Signature;
using Archive.BL.Ca.Databases;
using Archive.BL.Ca.Documents;
using Archive.Configuration.Options;
using Archive.Cryptography.CryptoServives;
using Archive.DAL.DocumentRepository;
using static Archive.Enums.DocumentEnums;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Archive.BL.DocumentLogic;

public class DocumentSearchBl : IDocumentSearchBl
{
    private readonly ILogger<DocumentSearchBl> _logger;
    private readonly IContainerRepository _containerRepository;
    private readonly ArchiveCaOptions _archiveCaOptions;
    private readonly IDocumentManagerFactory _documentManagerFactory;
    private readonly IDatabaseManager _databaseManager;

    public DocumentSearchBl(ILogger<DocumentSearchBl> logger,
        IContainerRepository documentRepo,
        IOptions<ArchiveCaOptions> archiveCaOptions,
        IDocumentManagerFactory? documentManagerFactory = null,
        IDatabaseManager? databaseManager = null)
    {
        _logger = logger;
        _containerRepository = documentRepo;
        _archiveCaOptions = archiveCaOptions.Value;

        if (_archiveCaOptions.UseArchiveCa)
        {
            _documentManagerFactory = documentManagerFactory ?? throw new ArgumentNullException(nameof(documentManagerFactory));
            _databaseManager = databaseManager ?? throw new ArgumentNullException(nameof(databaseManager));
        }
    }

    /// <summary>
    /// Получить документ (т.е. список контейнеров, содержащих хэш).
    /// </summary>
    /// <param name="hash">Хэш.</param>
    /// <returns>Список контейнеров, содержащих хэш.</returns>
    public async Task<IEnumerable<Container>> GetDocuments(byte[] hash)
    {
        // Each repository item is cast to Container; the cast fails at enumeration time if an item
        // is of another type.
        return (await _containerRepository.GetDocumentsAsync(hash)).Select(d => (Container)d);
    }

    /// <summary>
    /// Получить пользовательские подписи.
    /// </summary>
    /// <param name="containerId">ИД контейнера, в котором содержатся подписи.</param>
    public async Task<IEnumerable<Signature>> GetSignatures(Guid containerId)
    {
        return await _containerRepository.GetSignaturesAsync(containerId);
    }

    /// <summary>
    /// Получить историю обработки документа.
    /// </summary>
    /// <param name="containerId">ИД контейнера.</param>
    /// <returns>История обработки документа.</returns>
    public async Task<DocumentHistory> GetDocumentHistory(Guid containerId)
    {
        return new DocumentHistory(await _containerRepository.GetDocumentHistoryAsync(containerId));
    }

    /// <summary>
    /// Получает подписанный документ по ИД контейнера из подсистемы Архива УЦ.
    /// </summary>
    /// <param name="containerId">ИД контейнера.</param>
    public async Task<Stream?> GetDocumentCaAsync(Guid containerId)
    {
        if (!_archiveCaOptions.UseArchiveCa)
        {
            _logger.LogError("Подсистема Архив УЦ не активна.");
            throw new InvalidOperationException("Подсистема Архив УЦ не активна.");
        }

        var documentContext = await _databaseManager.GetDocumentDbContextOrDefaultAsync(containerId.ToString());
        if (documentContext is null)
        {
            _logger.LogError("Unable to acquire DocumentContext while retrieving signed document for container {@containerId}.", containerId.ToString());
            return null;
        }

        // When the database is unreachable, the context is disposed here because it is not handed
        // on; on success it stays open because the returned stream may still depend on it.
        if (!await documentContext.Database.CanConnectAsync())
        {
            _logger.LogError("Unable to connect to database {connectionString}.", documentContext.ConnectionString);
            documentContext.Dispose();
            return null;
        }

        var documentManager = _documentManagerFactory.CreateDocumentManager(documentContext);

        Stream? content;
        try
        {
            content = await documentManager.GetDocumentContentAsync(containerId.ToString());
        }
        catch
        {
            await documentContext.DisposeAsync();
            throw;
        }

        if (content is null)
        {
            await documentContext.DisposeAsync();
        }

        return content;
    }

    /// <summary>
    /// Получить документ (список контейнеров с одинаковым хэшом).
    /// </summary>
    /// <param name="container">Контейнер.</param>
    /// <returns>Список контейнеров с одинаковым хэшом.</returns>
    public async Task<IEnumerable<Container>> GetDocuments(Container container)
    {
        // Получить хэш контейнера
        var hash = GostHash.Compute(container.Content);

        // Загрузить контейнеры по хэшу.
        return await GetDocuments(hash);
    }

    /// <summary>
    /// Получить статус контейнера.
    /// </summary>
    /// <param name="id">ИД контейнера.</param>
    /// <returns>Статус контейнера.</returns>
    public async Task<ContainerStatus> GetContainerStatusAsync(Guid id)
    {
        return await _containerRepository.GetContainerStatusAsync(id);
    }

    /// <summary>
    /// Получить контейнер из одного из источников.
    /// </summary>
    /// <param name="containerId">ИД контейнера.</param>
    /// <returns>Контейнер, полученный из источника.</returns>
    /// <exception cref="InvalidOperationException">Контейнер с предоставленным ИД найден не был.</exception>
    public async Task<Container> GetContainerAsync(Guid containerId)
    {
        var container = await _containerRepository.GetContainerOrDefaultAsync(containerId);
        if (container is null)
        {
            _logger.LogError("Container not found with id {containerId}.", containerId.ToString());
            throw new InvalidOperationException($"Container not found with id {containerId}.");
        }

        if (_archiveCaOptions.UseArchiveCa)
        {
            var context = await _databaseManager.GetDocumentDbContextOrDefaultAsync(containerId.ToString());

            try
            {
                if (context is not null)
                {
                    // The pessimistic status is set first and only raised to WithSigning once the
                    // connection check passes, so an unreachable database leaves the
                    // connection-error status.
                    container.SignedDocumentStatus = SignedDocumentStatus.SigningNotAvailableDueToConnectionError;

                    var documentManager = _documentManagerFactory.CreateDocumentManager(context);

                    // Невозможно прочитать данные, если БД недоступна
                    if (await context.Database.CanConnectAsync())
                    {
                        var documentInfo = await documentManager.GetDocumentInfoAsync(containerId.ToString());

                        // UseArchiveCa reflects whether the document actually exists in the store,
                        // not just whether a database link is recorded.
                        container.UseArchiveCa = documentInfo != null;
                        container.SignedDocumentStatus = SignedDocumentStatus.WithSigning;
                    }
                }
            }
            finally
            {
                // The context is always disposed, including when the connection check or lookup
                // throws.
                if (context is not null)
                {
                    await context.DisposeAsync();
                }
            }
        }

        return container;
    }

    /// <summary>
    /// Получить результаты поиска в виде коллекции документов.
    /// </summary>
    /// <param name="req">Модель поиска.</param>
    /// <returns>Результаты поиска в виде коллекции документов.</returns>
    public async Task<DocumentList> GetDocumentsAsync(ContainerSearch req)
    {
        var documents = await _containerRepository.GetDocumentsAsync(req);
        // TotalRecords is left null; counting is a separate call so a page query does not also pay
        // for a full count.
        return new DocumentList
        { Documents = documents, TotalRecords = null };
    }

    /// <summary>
    /// Получить кол-во контейнеров, удовлетворяющих фильтрам.
    /// </summary>
    /// <param name="req">Модель поиска.</param>
    /// <returns>Кол-во контейнеров, удовлетворяющих фильтрам.</returns>
    public async Task<long> CountContainersAsync(ContainerSearch req)
    {
        return await _containerRepository.CountContainersAsync(req);
    }
}
