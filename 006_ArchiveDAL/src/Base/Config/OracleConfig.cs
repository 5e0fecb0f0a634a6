/*
 * Sets up an Entity Framework Core context for the Oracle provider with the given connection
 * string.
 */
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.Base.Config;

public class OracleConfig : IEfCoreConfig
{
    public void UseDb(DbContextOptionsBuilder options, string connectionString)
    {
        options.UseOracle(connectionString);
    }
}
