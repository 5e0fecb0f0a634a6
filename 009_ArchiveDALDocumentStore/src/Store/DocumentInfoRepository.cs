using System.Threading.Tasks;
using Archive.DAL.DocumentStore.Entities;
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.DocumentStore.Store
{
  /// <inheritdoc />
  public class DocumentInfoRepository : IDocumentInfoRepository
  {
    private readonly DocumentStoreDbContext dbContext;

    public DocumentInfoRepository(DocumentStoreDbContext dbContext)
    {
      this.dbContext = dbContext;
    }

    /// <inheritdoc />
    public async Task AddAsync(DocumentInfoEntity entity)
    {
      await dbContext.DocumentInfos.AddAsync(entity);
      await dbContext.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task<DocumentInfoEntity> GetAsync(string documentId)
    {
      return await dbContext.DocumentInfos.FirstOrDefaultAsync(x => x.Id == documentId);
    }

    /// <summary>
    /// Deletes the document row and returns the handle of its separately stored content (null
    /// when there is none or no row).
    /// </summary>
    public async Task<string> DeleteAsync(string containerId)
    {
      var entity = await dbContext.DocumentInfos.FirstOrDefaultAsync(x => x.Id == containerId);
      if (entity == null)
      {
        return null;
      }

      dbContext.DocumentInfos.Remove(entity);
      await dbContext.SaveChangesAsync();
      return entity.LargeObjectHandle;
    }
  }
}
