/*
 * Supplies EF Core design-time tools, such as migration commands, with an ArchiveDbContext
 * configured for Oracle, combining fixed connection options with general options that name the
 * provider.
 */
using NortaVio.DbMigrator;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Archive.DAL.Base;
using Oracle.EntityFrameworkCore.Infrastructure;
using Archive.Configuration.Options;

namespace Archive.Database.Oracle;

internal class OracleApplicationDbContextFactory : IDesignTimeDbContextFactory<ArchiveDbContext>
{
    public ArchiveDbContext CreateDbContext(string[] args)
    {
        var builder = new DbContextOptionsBuilder<ArchiveDbContext>();
        // The migrations assembly setting makes the tools place and look for migrations in this
        // assembly.
        builder.UseOracle(
            "User ID=test; Password=password; Data Source=ORCL;",
            options => options.MigrationsAssembly("Archive.Database.Oracle"));

        // The context receives this provider name alongside its options.
        GeneralOptions generalOptions = new GeneralOptions
        {
            DatabaseProvider = "Oracle"
        };
        
        return new ArchiveDbContext(builder.Options, generalOptions);
    }
}
