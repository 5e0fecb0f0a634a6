/*
 * Builds an IDocumentManager bound to a supplied document store database context.
 */
using Archive.BL.Ca.Documents;
using Archive.DAL.DocumentStore;

namespace Archive.BL.Ca.Databases;

public interface IDocumentManagerFactory
{
    public IDocumentManager CreateDocumentManager(DocumentStoreDbContext context);
}
