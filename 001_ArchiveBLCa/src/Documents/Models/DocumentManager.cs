/*
 * Serves as the abstract base for per-provider document managers. Subclasses supply deleting,
 * reading content and writing. This class answers database-identifier and document-information
 * queries from the repository and configuration store it is given. GetDatabaseIdAsync and
 * GetConfigurationId read the same value, but only the first logs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Archive.DAL.DocumentStore.Store;
using Microsoft.Extensions.Logging;

namespace Archive.BL.Ca.Documents.Models;

public abstract class DocumentManager: IDocumentManager
{
    private readonly IDocumentInfoRepository _documentInfoStore;
    private readonly IConfigurationStore _configurationStore;
    private readonly ILogger<DocumentManager> _logger;
    
    public abstract Task DeleteDocumentAsync(string id);
    public abstract Task<Stream> GetDocumentContentAsync(string id);
    public abstract Task<DocumentInfo> WriteDocumentAsync(DocumentAddRequest request);

    public DocumentManager(
        IDocumentInfoRepository documentInfoStore,
        IConfigurationStore configurationStore,
        ILogger<DocumentManager> archiveLogger)
    {
        _documentInfoStore = documentInfoStore;
        _configurationStore = configurationStore;
        _logger = archiveLogger;
    }

    /// <summary>
    /// A null result means the database has no stored identifier; it is logged as a warning and
    /// returned rather than thrown.
    /// </summary>
    public virtual async Task<string> GetDatabaseIdAsync ()
    {
        _logger.LogDebug("Begin retrieving database identifier.");

        var databaseId = await _configurationStore.GetDatabaseConfigurationId();

        if (databaseId == null)
        {
            _logger.LogWarning("Database identifier was not found.");
        }
        else
        {
            _logger.LogDebug($"Successfuly retrieved database identifier.");
        }

        return databaseId;
    }

    public virtual async Task<DocumentInfo> GetDocumentInfoAsync(string containerId)
    {
        _logger.LogDebug("Begin downloading document information for container {@containerId}.", containerId.ToString());

        var entity = await _documentInfoStore.GetAsync(containerId);

        if (entity == null)
        {
            _logger.LogWarning("Document information not found for container {@containerId}.", containerId.ToString());

            return null;
        }

        _logger.LogDebug("Successfuly found document information for container {@containerId}.", containerId.ToString());

        var result = entity.ToDocumentInfo();

        _logger.LogDebug("Finished downloading document information for container {@containerId}.", containerId.ToString());

        return result;
    }

    /// <summary>
    /// Unlogged twin of GetDatabaseIdAsync, used by DatabaseManager.CheckConnectionString to
    /// compare a database's stored identifier with its registration.
    /// </summary>
    public async Task<string> GetConfigurationId()
    {
        return await _configurationStore.GetDatabaseConfigurationId();
    }
}
