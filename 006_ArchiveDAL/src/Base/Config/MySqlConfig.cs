/*
 * Implements IEfCoreConfig, but its UseDb makes no call on the options builder.
 */
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.Base.Config;

public class MySqlConfig : IEfCoreConfig
{
    public void UseDb(DbContextOptionsBuilder options, string connectionString)
    {
    }
}
