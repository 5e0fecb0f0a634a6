/*
 * Declares asynchronous add and lookup of document info entities, plus deletion by container id
 * returning a string.
 */
using System.Threading.Tasks;
using Archive.DAL.DocumentStore.Entities;

namespace Archive.DAL.DocumentStore.Store
{
  public interface IDocumentInfoRepository
  {
    Task AddAsync(DocumentInfoEntity entity);
    Task<DocumentInfoEntity> GetAsync(string documentId);
    Task<string> DeleteAsync(string containerId);
  }
}
