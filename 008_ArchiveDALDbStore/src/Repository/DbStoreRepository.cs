/*
 * Wraps the EF context to keep database links and the mapping from document identifiers to those
 * links. A document's connection string is found by looking up its mapping, then the link by key,
 * then reading the property. Every write saves at once through SaveChangesAsync, and on failure it
 * logs the error message and rethrows the original exception. Reads return null when nothing
 * matches; only removing a missing document mapping throws.
 */
namespace Archive.DAL.DbStore.Repository;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Archive.Enums.DbStore;
using Archive.DAL.DbStore.Models;
using Archive.DAL.DbStore.Entities;

/// <inheritdoc />
public class DbStoreRepository : IDbStoreRepository
{
    /// <summary>
    /// EF context to DbStore database
    /// </summary>
    private readonly DbStoreDbContext _dbContext;

    /// <summary>
    /// Logger class
    /// </summary>
    private readonly ILogger<DbStoreRepository> _logger;

    /// <summary>
    /// Constructor
    /// </summary>
    public DbStoreRepository(DbStoreDbContext dbContext, ILogger<DbStoreRepository> logger)
    {
        _dbContext = dbContext;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<int> AddDbLinkAsync(DbLinkEntity dbLinkEntity)
    {
        // Add only starts tracking the entity. The generated key is read from the tracked entry
        // after SaveChangesAsync, once EF has filled it in from the store.
        var links = _dbContext.DbLinks.Add(dbLinkEntity);
        try
        {
            await _dbContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            // Only the exception message is logged, and the bare throw passes the original
            // exception and its stack trace to the caller.
            _logger.LogError("{}: Error while adding {}. Description: {}.", nameof(AddDbLinkAsync), nameof(DbLinkEntity), e.Message);
            throw;
        }

        return links.Entity.Id;
    }


    /// <inheritdoc />
    public async Task AddDocumentDatabaseAsync(DocumentDatabaseEntity dd)
    {
        // Any Id the caller set is replaced with a new GUID string, so each call adds a new row.
        dd.Id = Guid.NewGuid().ToString();
        _dbContext.DocumentDatabases.Add(dd);
        try
        {
            await _dbContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            _logger.LogError("{}: Error while adding {}. Description: {}.", nameof(AddDocumentDatabaseAsync), nameof(DocumentDatabaseEntity), e.Message);
            throw;
        }
    }


    /// <inheritdoc />
    public async Task<IEnumerable<DbLinkEntity>> GetDbLinksAsync()
    {
        return await _dbContext.DbLinks
            .ToListAsync();
    }

    /// <summary>
    /// Get database link or default
    /// </summary>
    /// <param name="documentId">Document in archive</param>
    /// <returns>Database associated with document or default one</returns>
    public async Task<DbLinkEntity?> GetDbLinkOrDefaultAsync(string documentId)
    {
        // The document mapping gives an int key, and FindAsync then looks it up on the link's
        // primary key, checking tracked entities before it queries. If there is no mapping, or no
        // link has that key, the result is null.
        var dbId = await GetDatabaseIdOrDefaultAsync(documentId);
        if (dbId == null) return null;
        var link = await _dbContext.DbLinks.FindAsync(dbId);
        return link ?? null;
    }

    /// <inheritdoc />
    public async Task<int?> GetDatabaseIdOrDefaultAsync(string documentId)
    {
        // The query has no ordering, so if one document has several mappings, whichever row comes
        // back first is used.
        var doc = await _dbContext.DocumentDatabases.FirstOrDefaultAsync(d => d.DocumentId == documentId);
        return doc?.DatabaseId;
    }


    /// <inheritdoc />
    public async Task<string?> GetConnectionStringOrDefaultAsync(string documentId)
    {
        var link = await GetDbLinkOrDefaultAsync(documentId);
        return link?.ConnectionString;
    }

    /// <inheritdoc />
    public async Task<DbLinkEntity?> GetDbLinkAsync(int id)
    {
        return await _dbContext.DbLinks.FindAsync(id);
    }

    /// <inheritdoc />
    public async Task<DbLinkEntity?> GetDbLinkAsync(string dbId)
    {
        // This overload matches the DatabaseId text column, not the int primary key used by the
        // other overload.
        return await _dbContext.DbLinks
            .FirstOrDefaultAsync(l => l.DatabaseId == dbId);
    }


    /// <inheritdoc />
    public async Task<DbLinkEntity?> GetActiveDbOrDefaultAsync()
    {
        // With no ordering, if more than one link is Active, any one of them may be returned.
        return await _dbContext.DbLinks
            .FirstOrDefaultAsync(l => l.Availability == DbAvailability.Active);

    }

    /// <inheritdoc />
    public async Task<IEnumerable<DbLinkEntity>> GetDbLinksAsync(DbLinkSearchFilters? filters = null)
    {
        // Apply is plain C#, so all links are loaded and then filtered in memory. For example,
        // Availability Active with an empty ConnectionString keeps only the Active links.
        return filters == null
            ? await _dbContext.DbLinks.ToListAsync()
            : (await _dbContext.DbLinks.ToListAsync()).Where(l => filters.Apply(l)).ToList();
    }

    /// <inheritdoc />
    public async Task UpdateDbLinkAsync(DbLinkEntity dbLinkEntity)
    {
        // The link is looked up by primary key first and then by DatabaseId, so the caller can
        // identify it by either one.
        var link = await _dbContext.DbLinks.FindAsync(dbLinkEntity.Id);
        if (link == null)
        {
            link = await _dbContext.DbLinks.FirstOrDefaultAsync(l => l.DatabaseId == dbLinkEntity.DatabaseId);
            if (link == null)
            {
                _logger.LogError("{}: Database not found.", nameof(UpdateDbLinkAsync));
                throw new InvalidOperationException("Database doesn't exist.");
            }
        }
        // Only non-default values are copied. A blank connection string, a null To, a From of
        // DateTime.MinValue or an Availability equal to the enum's zero value leaves the stored
        // value unchanged.
        if (!String.IsNullOrWhiteSpace(dbLinkEntity.ConnectionString))
            link.ConnectionString = dbLinkEntity.ConnectionString;
        if (dbLinkEntity.To != default)
            link.To = dbLinkEntity.To;
        if (dbLinkEntity.From != default)
            link.From = dbLinkEntity.From;
        if (dbLinkEntity.Availability != default)
            link.Availability = dbLinkEntity.Availability;

        try
        {
            // The entity is tracked from the lookup, so saving writes only the properties that
            // changed.
            await _dbContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            _logger.LogError("{}: Error while updating {}. Description: {}.", nameof(UpdateDbLinkAsync), nameof(DbLinkEntity), e.Message);
            throw;
        }

    }

    /// <inheritdoc />
    public async Task RemoveDbLinkAsync(string id)
    {
        // The link is matched by DatabaseId. If none is found the method just returns, whereas
        // removing a document mapping throws.
        var link = await _dbContext.DbLinks.FirstOrDefaultAsync(l => l.DatabaseId == id);
        if (link == null)
        {
            return;
        }
        _dbContext.Remove(link);
        try
        {
            await _dbContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            _logger.LogError("{}: Error while removing {}. Description: {}.", nameof(RemoveDbLinkAsync), nameof(DbLinkEntity), e.Message);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task RemoveDocumentDatabaseAsync(string documentId)
    {
        // Only the first mapping found for the document is removed.
        var doc = await _dbContext.DocumentDatabases.FirstOrDefaultAsync(e => e.DocumentId == documentId);
        if (doc == null)
        {
            throw new InvalidOperationException($"No document-database link with document {documentId}");
        }

        _dbContext.DocumentDatabases.Remove(doc);
        try
        {
            await _dbContext.SaveChangesAsync();
        }
        catch (Exception e)
        {
            _logger.LogError("{}: Error while removing {}. Description: {}.", nameof(RemoveDocumentDatabaseAsync), nameof(DocumentDatabaseEntity), e.Message);
            throw;
        }
    }
}
