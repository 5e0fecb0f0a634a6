/*
 * Reads the database identifier from the first configuration row without tracking it. With no row
 * the result is null rather than an exception.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.DocumentStore.Store
{
  /// <inheritdoc />
  public class ConfigurationStore : IConfigurationStore
  {
    private readonly DocumentStoreDbContext dbContext;

    public ConfigurationStore(DocumentStoreDbContext dbContext)
    {
      this.dbContext = dbContext;
    }

    /// <inheritdoc />
    public async Task<string> GetDatabaseConfigurationId()
    {
      return (await dbContext.Configuration.AsNoTracking().FirstOrDefaultAsync())?.DatabaseId;
    }
  }
}
