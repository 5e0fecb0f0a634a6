/*
 * Saves a signed document from a request into the CA archive and records which database holds it.
 * The save is refused when the archive subsystem is switched off in options. Otherwise the content
 * goes through a document manager built for the active database context. Order matters: the
 * manager writes the content first, then reports its database id. That id is resolved to a link
 * whose Id is stored against the container id.
 */
using Archive.BE.RequestModels;
using Archive.BL.Ca.Databases;
using Archive.BL.Ca.Databases.Models;
using Archive.BL.Ca.Documents.Models;
using Archive.Configuration.Options;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;


namespace Archive.BL.Ca.Documents;

public class ArchiveCaDocumentSaver: IDocumentSaver
{
    private readonly ILogger<ArchiveCaDocumentSaver> _logger;
    private readonly ArchiveCaOptions _archiveCaOptions;
    private readonly IDatabaseManager _databaseManager;
    private readonly IDocumentManagerFactory _documentManagerFactory;

    public ArchiveCaDocumentSaver(
        ILogger<ArchiveCaDocumentSaver> archiveLogger,
        IOptions<ArchiveCaOptions> archiveCaOptions,
        IDatabaseManager databaseManager,
        IDocumentManagerFactory documentManagerFactory)
    {
        _logger = archiveLogger;
        _archiveCaOptions = archiveCaOptions.Value;
        _databaseManager = databaseManager;
        _documentManagerFactory = documentManagerFactory;
    }

    public async Task SaveAsync(SaveDocumentRequest request)
    {
        _logger.LogDebug("Начало cохранения в Архив УЦ подписанного документа из контейнера с идентификатором {@containerId}.", request.ContainerId);

        // The check comes before any database work, so a disabled subsystem opens no context and
        // throws instead of returning quietly.
        if (!_archiveCaOptions.UseArchiveCa)
        {
            _logger.LogError("Не удалось сохранить подписанный документ из контейнера с идентификатором {@containerId}, так как подсистема Архив УЦ не активна ({@UseArchiveCa} = false).", request.ContainerId, nameof(_archiveCaOptions.UseArchiveCa));

            throw new InvalidOperationException("Подсистема Архив УЦ не активна.");
        }

        // The context lives until the method ends, so it outlasts the manager created over it and
        // every call made through that manager below.
        using var documentStoreContext = await _databaseManager.GetActiveDbContextOrDefaultAsync();
        var documentManager = _documentManagerFactory.CreateDocumentManager(documentStoreContext);

        using (var ms = new MemoryStream(request.Content))
        {
            // SmallFile uses a strict comparison: with MaxSmallFileSizeBytes of 1000, a 999-byte
            // document is small and a 1000-byte one is not.
            var addRequest = new DocumentAddRequest
            {
                ContainerId = request.ContainerId,
                SmallFile = request.Content.Length < _archiveCaOptions.MaxSmallFileSizeBytes,
                ContentStream = ms,
                PluginName = request.PluginName
            };

            await documentManager.WriteDocumentAsync(addRequest);
            var databaseId = await documentManager.GetDatabaseIdAsync();

            DbLink dbLink = await _databaseManager.GetDbLinkAsync(databaseId);

            // The container id is stored as its string form, the same form the managers use for
            // row ids.
            await _databaseManager.AddDocumentDatabaseAsync(request.ContainerId.ToString(), dbLink.Id);
        }

        _logger.LogInformation("Подписанный документ из контейнера с идентификатором {@containerId} сохранён в Архив УЦ.", request.ContainerId);
    }
}
