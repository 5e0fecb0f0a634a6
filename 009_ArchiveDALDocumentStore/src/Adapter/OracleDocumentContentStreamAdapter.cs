using System.IO;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.DocumentStore.Adapter
{
  /// <summary>
  /// Reads and writes document content in the BLOB column of the document information row.
  /// </summary>
  public class OracleDocumentContentStreamAdapter : IDocumentContentStreamAdapter
  {
    private readonly DocumentStoreDbContext dbContext;

    public OracleDocumentContentStreamAdapter(DocumentStoreDbContext dbContext)
    {
      this.dbContext = dbContext;
    }

    /// <summary>
    /// Returns null when the container has no document row.
    /// </summary>
    public async Task<Stream> Read(string containerId)
    {
      var entity = await dbContext.DocumentInfos.AsNoTracking().FirstOrDefaultAsync(x => x.Id == containerId);
      return entity == null ? null : new MemoryStream(entity.Content ?? new byte[0]);
    }

    /// <summary>
    /// Replaces the content of the container's existing document row.
    /// </summary>
    public async Task Write(string containerId, Stream stream)
    {
      var entity = await dbContext.DocumentInfos.FirstAsync(x => x.Id == containerId);
      using var memoryStream = new MemoryStream();
      await stream.CopyToAsync(memoryStream);
      entity.Content = memoryStream.ToArray();
      await dbContext.SaveChangesAsync();
    }
  }
}
