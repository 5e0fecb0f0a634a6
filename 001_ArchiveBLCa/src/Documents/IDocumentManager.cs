/*
 * Stores documents, then reads their content as a stream, reads their metadata or deletes them by
 * string id, and reports database and configuration ids.
 */
using Archive.BL.Ca.Documents.Models;

namespace Archive.BL.Ca.Documents;

public interface IDocumentManager
{
    Task<DocumentInfo> WriteDocumentAsync(DocumentAddRequest request);

    Task<Stream> GetDocumentContentAsync(string id);

    Task<DocumentInfo> GetDocumentInfoAsync(string id);

    Task<string> GetDatabaseIdAsync();

    Task DeleteDocumentAsync(string id);

    Task<string> GetConfigurationId();
}
