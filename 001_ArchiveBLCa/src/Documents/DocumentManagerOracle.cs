/*
 * Keeps document content for an Oracle store, either in the database or through a named storage
 * plugin. Each document has one info row keyed by the container id string. A row that names a
 * plugin holds no content, only the plugin's external path. Reads and deletes first look the row
 * up, then go through the plugin or the content stream adapter. Writes pick the path from the
 * request's PluginName. A database write runs the row insert and the content write in one ambient
 * transaction.
 */
using Microsoft.Extensions.Logging;

using Archive.BL.Ca.Documents.Models;
using Archive.DAL.DocumentStore.Adapter;
using Archive.DAL.DocumentStore.Entities;
using Archive.DAL.DocumentStore.Store;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Design.Models;
using NortaVio.Archive.Plugins.Interfaces;
using System.Transactions;

namespace Archive.BL.Ca.Documents;

/// <inheritdoc/>
public class DocumentManagerOracle : DocumentManager
{
    private readonly IDocumentInfoRepository _documentInfoRepository;
    private readonly IDocumentContentStreamAdapter _documentContentStreamAdapter;
    private readonly ILogger<DocumentManager> _logger;
    private readonly IDocumentStoragePluginProvider _documentStoragePluginProvider;

    /// <inheritdoc />
    public DocumentManagerOracle(
        IDocumentInfoRepository documentInfoStore,
        IConfigurationStore configurationStore,
        IDocumentContentStreamAdapter documentContentStreamAdapter,
        ILogger<DocumentManager> archiveLogger,
        IDocumentStoragePluginProvider documentStoragePluginProvider)
        : base(documentInfoStore, configurationStore, archiveLogger)
    {
        _documentInfoRepository = documentInfoStore;
        _documentContentStreamAdapter = documentContentStreamAdapter;
        _logger = archiveLogger;
        _documentStoragePluginProvider = documentStoragePluginProvider;
    }

    /// <inheritdoc/>
    public override async Task DeleteDocumentAsync(string containerId)
    {
        _logger.LogDebug("Begin deleting document content. Container identifier: {@containerId}.", containerId.ToString());

        // Content kept by a storage plugin is deleted through that plugin before the row.
        var documentInfo = await _documentInfoRepository.GetAsync(containerId);
        // A missing row gives a null PluginName, so the plugin step is skipped and only the
        // repository delete runs.
        if (!string.IsNullOrWhiteSpace(documentInfo?.PluginName))
        {
            // ExternalPath is set whenever PluginName is, since both are filled together by
            // WriteToPluginAsync, hence the null-forgiving operator.
            var result = GetStoragePlugin(documentInfo.PluginName).Delete(documentInfo.ExternalPath!);
            if (result.IsFailure)
            {
                var error = $"Unable to delete document \"{documentInfo.ExternalPath}\" via plugin " +
                    $"\"{documentInfo.PluginName}\". Error message: {result.Error}.";
                _logger.LogError(error);
                throw new InvalidOperationException(error);
            }
        }

        await _documentInfoRepository.DeleteAsync(containerId);

        _logger.LogDebug("Successfully deleted document content. Container identifier: {@containerId}.", containerId.ToString());
    }

    /// <inheritdoc/>
    public override async Task<Stream> GetDocumentContentAsync(string containerId)
    {
        _logger.LogDebug("Begin downloading document content. Container identifier: {@containerId}.", containerId.ToString());

        // A row that names a storage plugin holds no content: the plugin serves it.
        var documentInfo = await _documentInfoRepository.GetAsync(containerId);
        // A missing row or a row without a plugin falls through to the stream adapter, which reads
        // by container id alone.
        if (!string.IsNullOrWhiteSpace(documentInfo?.PluginName))
        {
            var result = GetStoragePlugin(documentInfo.PluginName).Get(documentInfo.ExternalPath!);
            if (result.IsFailure)
            {
                var error = $"Unable to get document \"{documentInfo.ExternalPath}\" from plugin " +
                    $"\"{documentInfo.PluginName}\". Error message: {result.Error}.";
                _logger.LogError(error);
                throw new InvalidOperationException(error);
            }

            // The plugin returns the whole document as bytes, so the caller gets an in-memory
            // stream rather than a database stream.
            return new MemoryStream(result.Value.Raw);
        }

        return await _documentContentStreamAdapter.Read(containerId);
    }

    /// <summary>
    /// Turns the provider's null result into an exception, so callers can use the plugin without
    /// their own null check.
    /// </summary>
    private IDocumentStoragePlugin GetStoragePlugin(string pluginName)
    {
        var plugin = _documentStoragePluginProvider.GetPluginOrDefault(pluginName);
        if (plugin == null)
        {
            var error = $"Unable to load plugin \"{pluginName}\".";
            _logger.LogError(error);
            throw new InvalidOperationException(error);
        }

        return plugin;
    }

    /// <inheritdoc/>
    public override async Task<DocumentInfo> WriteDocumentAsync(DocumentAddRequest request)
    {
        DocumentInfo documentInfo;
        // Whitespace-only names count as no plugin, the same test the read and delete paths use to
        // tell plugin rows apart.
        if (string.IsNullOrWhiteSpace(request.PluginName))
        {
            documentInfo = await WriteToDatabaseAsync(request);
        }
        else
        {
            documentInfo = await WriteToPluginAsync(request);
        }

        return documentInfo;
    }

    private async Task<DocumentInfo> WriteToPluginAsync(DocumentAddRequest request)
    {
        var pluginName = request.PluginName;
        var configuredPlugin = _documentStoragePluginProvider.GetConfiguredPluginOrDefault(pluginName);

        if (configuredPlugin == null)
        {
            var error = $"Plugin \"{pluginName}\" not found.";
            _logger.LogError(error);
            throw new InvalidOperationException(error);
        }

        var plugin = configuredPlugin.Plugin;
        var pluginConfiguration = configuredPlugin.Configuration;

        // The read-only check runs before the content is read, so a rejected request leaves the
        // stream position untouched.
        if (pluginConfiguration.ReadOnly)
        {
            var error = $"Plugin \"{pluginName}\" is read-only.";
            _logger.LogError(error);
            throw new InvalidOperationException(error);
        }

        // Copies from the stream's current position to its end, so the whole document is held in
        // memory for the plugin.
        var rawContent = GetBytesFromStream(request.ContentStream);

        // The plugin receives a container with no signatures and status Arrived, and its result
        // value is kept as the external path.
        var result = plugin
            .Save(new Container(
                id: request.ContainerId,
                signatures: null,
                document: new Document(raw: rawContent),
                status: ContainerStatus.Arrived));

        if (result.IsFailure)
        {
            var error = $"Unable to save document with container ID {request.ContainerId} via plugin " +
                $"\"{pluginName}\". Error message: {result.Error}.";
            _logger.LogError(error);
            throw new InvalidOperationException(error);
        }

        // FileSize is the stream's total Length, not the number of bytes copied, and Content stays
        // null because the plugin holds the data.
        var documentInfoEntity = new DocumentInfoEntity
        {
            Id = request.ContainerId.ToString(),
            FileSize = request.ContentStream.Length,
            StorageFormat = null,
            LargeObjectHandle = null,
            UploadTime = DateTime.Now,
            LastAccessTime = DateTime.Now,
            Content = null,
            ExternalPath = result.Value,
            PluginName = pluginName
        };

        await _documentInfoRepository.AddAsync(documentInfoEntity);
        return documentInfoEntity.ToDocumentInfo();
    }

    private async Task<DocumentInfo> WriteToDatabaseAsync(DocumentAddRequest request)
    {
        var containerId = request.ContainerId.ToString();
        _logger.LogDebug("Begin writing document content. Container identifier: {@containerId}.", request.ContainerId.ToString());

        // Async flow must be enabled, or the ambient transaction would not follow the awaits below
        // and the repository calls would run outside it.
        var transactionOptions = new TransactionOptions
        {
            IsolationLevel = IsolationLevel.ReadCommitted
        };
        using var scope = new TransactionScope(
            TransactionScopeOption.Required,
            transactionOptions,
            TransactionScopeAsyncFlowOption.Enabled);

        _logger.LogDebug("Begin transaction for writing document. Container identifier: {@containerId}.", containerId);

        _logger.LogDebug("Checking if document information already exists. Container identifier: {@containerId}.", containerId);

        // An existing row is kept as it is, including its FileSize and times, and only its content
        // is written again.
        var documentInfoEntity = await _documentInfoRepository.GetAsync(containerId);

        if (documentInfoEntity == null)
        {
            _logger.LogDebug("Document not found for container {@containerId}: adding new document information.", request.ContainerId.ToString());

            // The new row starts with a one-byte placeholder in Content and the oracle_blob
            // format. The real bytes are written afterwards by the stream adapter under this row's
            // Id.
            documentInfoEntity = new DocumentInfoEntity
            {
                Content = new byte[] { 0 },

                Id = containerId,
                FileSize = request.ContentStream.Length,
                StorageFormat = "oracle_blob",
                LastAccessTime = DateTime.Now,
                UploadTime = DateTime.Now,

                LargeObjectHandle = null,
                ExternalPath = null,
                PluginName = null
            };
            await _documentInfoRepository.AddAsync(documentInfoEntity);

            _logger.LogDebug("Successfully added document information. Container identifier: {@containerId}.", containerId);
        }

        _logger.LogDebug("Begin writing document content. Container identifier: {@containerId}.", containerId);

        await _documentContentStreamAdapter.Write(documentInfoEntity.Id, request.ContentStream);

        _logger.LogDebug("Document content successfully written. Container identifier: {@containerId}.", containerId);

        _logger.LogDebug("Complete transaction for writing document. Container identifier: {@containerId}.", containerId);

        // Without Complete, disposing the scope rolls back both the row insert and the content
        // write.
        scope.Complete();

        _logger.LogDebug("Successfuly completed transaction for writing document. Container identifier: {@containerId}.", containerId);

        return documentInfoEntity.ToDocumentInfo();
    }

    /// <summary>
    /// Reads from the current position, so a stream that was already read to its end yields an
    /// empty array.
    /// </summary>
    private static byte[] GetBytesFromStream(Stream stream)
    {
        using var memoryStream = new MemoryStream();
        stream.CopyTo(memoryStream);

        return memoryStream.ToArray();
    }
}
