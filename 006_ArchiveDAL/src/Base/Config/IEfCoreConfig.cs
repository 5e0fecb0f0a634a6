/*
 * Declares a hook that points Entity Framework Core options at a database connection string.
 */
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.Base.Config;

public interface IEfCoreConfig
{
    void UseDb(DbContextOptionsBuilder options, string connectionString);
}
