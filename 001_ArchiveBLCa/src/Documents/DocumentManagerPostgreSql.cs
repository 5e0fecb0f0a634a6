/*
 * Keeps document content for a PostgreSQL store in one of three shapes. Small files go inline as
 * bytea in the info row. Larger files become large objects referenced by a handle. Plugin-backed
 * documents keep only an external path. StorageFormat records which database shape a row uses, and
 * reads dispatch on it. Deletes remove plugin content first, then drop the row and any returned
 * large object in one transaction.
 */
using Archive.BL.Ca.Documents.Models;
using Archive.DAL.DocumentStore.Adapter;
using Archive.DAL.DocumentStore.Entities;
using Archive.DAL.DocumentStore.Store;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Models;
using NortaVio.Archive.Plugins.Interfaces;
using Microsoft.Extensions.Logging;
using System.Transactions;

namespace Archive.BL.Ca.Documents;

/// <summary>
/// Provides methods for managing documents in PostgreSQL database.
/// </summary>
public class DocumentManagerPostgreSql : DocumentManager
{
    private readonly ISqlStreamAdapter _sqlStreamAdapter;
    private readonly IDocumentInfoRepository _documentInfoStore;
    private readonly IDocumentStoragePluginProvider _documentStoragePluginProvider;
    private readonly ILogger<DocumentManager> _logger;

    /// <inheritdoc />
    public DocumentManagerPostgreSql(
        ISqlStreamAdapter sqlStreamAdapter,
        IDocumentInfoRepository documentInfoStore,
        IConfigurationStore configurationStore,
        IDocumentStoragePluginProvider documentStoragePluginProvider,
        ILogger<DocumentManager> archiveLogger)
        : base(documentInfoStore, configurationStore, archiveLogger)
    {
        _sqlStreamAdapter = sqlStreamAdapter;
        _documentInfoStore = documentInfoStore;
        _documentStoragePluginProvider = documentStoragePluginProvider;
        _logger = archiveLogger;
    }

    /// <inheritdoc />
    public override async Task<DocumentInfo> WriteDocumentAsync(DocumentAddRequest request)
    {
        DocumentInfo documentInfo;
        // Routing matches the read and delete paths: only a non-whitespace PluginName sends the
        // document to a plugin.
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

    /// <inheritdoc />
    public override async Task<Stream?> GetDocumentContentAsync(string documentId)
    {
        // Unlike the delete path, a missing row here is logged and answered with a null stream
        // rather than an exception.
        var documentInfo = await _documentInfoStore.GetAsync(documentId);
        if (documentInfo == null)
        {
            _logger.LogError("Unable to find document for container {containerId}.", documentId);
            return null;
        }

        if (string.IsNullOrWhiteSpace(documentInfo.PluginName))
        {
            // These strings must match those written by WriteToDatabaseAsync; any other value,
            // including null, throws.
            switch (documentInfo.StorageFormat)
            {
                case "postgres_bytea":
                    // Bytea rows carry the whole document in Content, so the stream is built
                    // straight from it.
                    return new MemoryStream(documentInfo.Content!);
                case "postgres_largeObjects":
                    return _sqlStreamAdapter.GetDocumentStream(documentInfo.LargeObjectHandle, documentInfo.StorageFormat, false, true);
                default:
                    _logger.LogError("Unknown document storage format.");
                    throw new InvalidOperationException("Unknown document storage format.");
            }
        }

        var documentStoragePlugin = _documentStoragePluginProvider
            .GetPluginOrDefault(documentInfo.PluginName);
        if (documentStoragePlugin == null)
        {
            var failureMessage = "Unable to load plugin \"" + documentInfo.PluginName + "\".";
            _logger.LogError(failureMessage);
            throw new InvalidOperationException(failureMessage);
        }

        // ExternalPath is always set for plugin rows by WriteToPluginAsync, hence the
        // null-forgiving operator.
        var result = documentStoragePlugin.Get(documentInfo.ExternalPath!);
        if (result.IsFailure)
        {
            var failureMessage = $"Unable to get document \"{documentInfo.ExternalPath!}\" from plugin \"{documentInfo.PluginName}\". " +
                $"Error message: {result.Error}.";
            _logger.LogError("Unable to get document {externalPath} from plugin {pluginName}. Details: {errorMessage}",
                documentInfo.ExternalPath!, documentInfo.PluginName, result.Error);
            throw new InvalidOperationException(failureMessage);
        }

        return new MemoryStream(result.Value.Raw);
    }

    /// <inheritdoc />
    public override async Task DeleteDocumentAsync(string id)
    {
        // A missing row means there is nothing to delete, so the call returns without error.
        var documentInfo = await _documentInfoStore.GetAsync(id);
        if (documentInfo == null)
        {
            return;
        }

        // Plugin content is removed before the row, and a plugin failure throws, leaving the row
        // in place.
        if (!string.IsNullOrWhiteSpace(documentInfo.PluginName))
        {
            var documentStoragePlugin = _documentStoragePluginProvider
                .GetPluginOrDefault(documentInfo.PluginName);
            if (documentStoragePlugin == null)
            {
                var failureMessage = "Unable to load plugin \"" + documentInfo.PluginName + "\".";
                _logger.LogError("Unable to load plugin {pluginName}.", documentInfo.PluginName);
                throw new InvalidOperationException(failureMessage);
            }

            var result = documentStoragePlugin.Delete(documentInfo.ExternalPath!);
            if (result.IsFailure)
            {
                var failureMessage = $"Unable to delete document \"{documentInfo.ExternalPath}\" via plugin \"{documentInfo.PluginName}\". " +
                    $"Error message: {result.Error}.";
                _logger.LogError(
                    "Unable to delete document {externalPath} via plugin {pluginName}. Details: {errorMessage}",
                    documentInfo.ExternalPath, documentInfo.PluginName, result.Error);

                throw new InvalidOperationException(failureMessage);
            }
        }

        var transactionScopeOption = TransactionScopeOption.Required;
        var transactionOptions = new TransactionOptions() { IsolationLevel = IsolationLevel.ReadUncommitted };
        using (var transactionScope = new TransactionScope(
            transactionScopeOption,
            transactionOptions,
            TransactionScopeAsyncFlowOption.Enabled))
        {
            // When the repository's delete returns a non-null handle, the stream it names is
            // removed inside the same scope, so row and stream go together.
            string? smallOid = await _documentInfoStore.DeleteAsync(id);
            if (smallOid != null)
            {
                await _sqlStreamAdapter.DeleteStream(smallOid);
            }

            // Without Complete, disposing the scope rolls back the row delete and the stream
            // delete.
            transactionScope.Complete();
        }
    }

    private async Task<DocumentInfo> WriteToDatabaseAsync(DocumentAddRequest request)
    {
        // Async flow lets the ambient transaction follow the awaits, so the large-object creation
        // and the row insert share it.
        var transactionScopeOption = TransactionScopeOption.Required;
        var transactionOptions = new TransactionOptions() { IsolationLevel = IsolationLevel.ReadUncommitted };
        using var transactionScope = new TransactionScope(
            transactionScopeOption,
            transactionOptions,
            TransactionScopeAsyncFlowOption.Enabled);

        byte[]? content = null;
        string? largeObjectHandle = null;
        long fileSize = 0;

        // SmallFile is decided by the caller; in ArchiveCaDocumentSaver a request is small when
        // its length is below MaxSmallFileSizeBytes.
        if (request.SmallFile)
        {
            largeObjectHandle = null;
            // Length is taken before the copy below, so it is the stream's total size whatever its
            // current position.
            fileSize = request.ContentStream.Length;
            content = GetBytesFromStream(request.ContentStream);
        }
        else
        {
            (largeObjectHandle, fileSize) = await _sqlStreamAdapter.CreateDocumentAsync(request.ContentStream, request.SmallFile);
        }

        var documentInfoEntity = new DocumentInfoEntity
        {

            Id = request.ContainerId.ToString(),
            FileSize = fileSize,
            StorageFormat = request.SmallFile ? "postgres_bytea" : "postgres_largeObjects",
            LargeObjectHandle = largeObjectHandle,
            UploadTime = DateTime.Now,
            LastAccessTime = DateTime.Now,
            Content = content,
            ExternalPath = null,
            PluginName = null
        };

        await _documentInfoStore.AddAsync(documentInfoEntity);
        // Complete runs only after the row is added, so a failed insert also rolls back a large
        // object created above.
        transactionScope.Complete();

        return documentInfoEntity.ToDocumentInfo();
    }

    private async Task<DocumentInfo> WriteToPluginAsync(DocumentAddRequest request)
    {
        // WriteDocumentAsync sends requests here only with a non-whitespace PluginName, so the
        // null-forgiving operator holds.
        var pluginName = request.PluginName!;
        var configuredPlugin = _documentStoragePluginProvider.GetConfiguredPluginOrDefault(pluginName);

        if (configuredPlugin == null)
        {
            var error = $"Plugin \"{pluginName}\" not found.";
            _logger.LogError("Plugin {pluginName} not found.", pluginName);
            throw new InvalidOperationException(error);
        }

        var plugin = configuredPlugin.Plugin;
        var pluginConfiguration = configuredPlugin.Configuration;

        if (pluginConfiguration.ReadOnly)
        {
            var error = $"Plugin \"{pluginName}\" is read-only.";
            _logger.LogError("Plugin {pluginName} is read-only.", pluginName);
            throw new InvalidOperationException(error);
        }

        // The plugin takes raw bytes, so the stream is read to its end here, before any row is
        // written.
        var rawContent = GetBytesFromStream(request.ContentStream);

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
            _logger.LogError("Unable to save document with container ID {containerId} via plugin \"{pluginName}\". Error message: {errorMessage}",
                request.ContainerId, pluginName, result.Error);
            throw new InvalidOperationException(error);
        }

        // Content and LargeObjectHandle stay null and ExternalPath is the plugin's save result.
        // The row is added only after the plugin save succeeds.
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

        await _documentInfoStore.AddAsync(documentInfoEntity);
        return documentInfoEntity.ToDocumentInfo();
    }

    private byte[] GetBytesFromStream(Stream stream)
    {
        using var memoryStream = new MemoryStream();
        stream.CopyTo(memoryStream);

        return memoryStream.ToArray();
    }
}
