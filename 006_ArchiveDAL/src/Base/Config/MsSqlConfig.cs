/*
 * Sets up an Entity Framework Core context for SQL Server with the given connection string.
 */
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.Base.Config;

public class MsSqlConfig : IEfCoreConfig
{
  public void UseDb(DbContextOptionsBuilder options, string connectionString)
  {
    options.UseSqlServer(connectionString);
  }
}
