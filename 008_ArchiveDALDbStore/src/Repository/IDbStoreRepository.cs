namespace Archive.DAL.DbStore.Repository;

using Archive.DAL.DbStore.Entities;
using Archive.DAL.DbStore.Models;

/// <summary>
/// Defines DB operations
/// </summary>
public interface IDbStoreRepository
{
    /// <summary>
    /// Creates a new link
    /// </summary>
    Task<int> AddDbLinkAsync(DbLinkEntity dbLinkEntity);

    /// <summary>
    /// Connects document to db
    /// </summary>
    /// <param name="dd">Connection data</param>
    Task AddDocumentDatabaseAsync(DocumentDatabaseEntity dd);

    /// <summary>
    /// Returns all database links
    /// </summary>
    Task<IEnumerable<DbLinkEntity>> GetDbLinksAsync();

    /// <summary>
    /// Returns database link by id 
    /// </summary>
    Task<DbLinkEntity?> GetDbLinkAsync(int id);

    /// <summary>
    /// Returns database link by id 
    /// </summary>
    /// <param name="dbId">Database id</param>
    Task<DbLinkEntity?> GetDbLinkAsync(string dbId);

    /// <summary>
    /// Get database link or default
    /// </summary>
    /// <param name="documentId">Document in archive</param>
    /// <returns>Database associated with document or default one</returns>
    Task<DbLinkEntity?> GetDbLinkOrDefaultAsync(string documentId);

    /// <summary>
    /// Gets database id for specified doc
    /// </summary>
    /// <param name="documentId">Document id</param>
    /// <returns>Database id</returns>
    Task<int?> GetDatabaseIdOrDefaultAsync(string documentId);

    /// <summary>
    /// Gets connection string for specified doc
    /// </summary>
    /// <param name="documentId">Document id</param>
    /// <returns>Database connection string</returns>
    Task<string?> GetConnectionStringOrDefaultAsync(string documentId);

    /// <summary>
    /// Updates link props
    /// </summary>
    Task UpdateDbLinkAsync(DbLinkEntity dbLinkEntity);

    /// <summary>
    /// Removes link
    /// </summary>
    Task RemoveDbLinkAsync(string id);

    /// <summary>
    /// Removes document-db link
    /// </summary>
    /// <param name="documentId">Document in db</param>
    Task RemoveDocumentDatabaseAsync(string documentId);

    /// <summary>
    /// Gets current for search active db
    /// </summary>
    Task<DbLinkEntity?> GetActiveDbOrDefaultAsync();

    /// <summary>
    /// Gets databases
    /// </summary>
    /// <param name="filters">Filters </param>
    Task<IEnumerable<DbLinkEntity>> GetDbLinksAsync(DbLinkSearchFilters? filters = null);
}
