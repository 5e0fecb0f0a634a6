/*
 * Declares the registry and context operations that DatabaseManager implements: mapping documents
 * to databases, registering databases, tracking their availability and checking connections.
 * Contexts returned here belong to the caller.
 */
using Archive.BE.Ca.Databases;
using Archive.DAL.DocumentStore;
using Archive.BL.Ca.Databases.Models;
using Archive.DAL.DocumentStore;

namespace Archive.BL.Ca.Databases;

using System.Collections.Generic;
using System.Threading.Tasks;

public interface IDatabaseManager
{
    Task AddDocumentDatabaseAsync(string docId, int dbId);
    Task<int> AddDbLinkAsync(DbLink link);
    Task<DocumentStoreDbContext> GetDocumentDbContextOrDefaultAsync(string documentId);
    /// <summary>
    /// The implementation throws when no active database exists instead of returning null.
    /// </summary>
    Task<DocumentStoreDbContext> GetActiveDbContextOrDefaultAsync();
    Task<DbLink> GetDbLinkAsync(string dbId);
    Task<DbLink> GetDbLinkAsync(int id);
    Task<IEnumerable<DbLink>> GetDbLinksAsync();
    Task DeleteDocumentDatabaseAsync(string docId);
    Task UpdateDbAvailabilitiesAsync();
    Task UpdateDbLink(DatabaseUpdateValidatedRequest request);
    Task<bool> CheckDatabaseAvailable(int id);
    Task<bool> CheckDatabaseExists(int id);
    Task<bool> CheckConnectionString(int databaseId, string connectionString);
    Task<bool> CheckDatabaseAvailable(string connectionString);
}
