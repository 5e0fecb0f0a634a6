/*
 * Sets up an Entity Framework Core context for PostgreSQL through Npgsql.
 */
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.Base.Config;

public class PostgreSqlConfig : IEfCoreConfig
{
    public void UseDb(DbContextOptionsBuilder dbContextOptionsBuilder, string connectionString)
    {
        // This is a process-wide switch, so it must be set before Npgsql first runs; it turns on
        // Npgsql's legacy DateTime-to-timestamp mapping.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        dbContextOptionsBuilder.UseNpgsql(connectionString);
    }
}
