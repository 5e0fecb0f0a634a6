/*
 * Builds an ArchiveDbContext for Entity Framework Core design-time tools, using the Npgsql
 * provider with a fixed connection string and a GeneralOptions whose DatabaseProvider is set to
 * PostgreSql.
 */
using Archive.Configuration.Options;
using Archive.DAL.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Archive.Database.PostgreSql;

internal class PostgreSqlArchiveDbContextFactory : IDesignTimeDbContextFactory<ArchiveDbContext>
{
    public ArchiveDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<ArchiveDbContext>();
        // MigrationsAssembly makes migrations be generated into and read from this assembly
        // instead of the assembly that defines ArchiveDbContext.
        optionsBuilder.UseNpgsql("User ID = userId; Password = password; Host = 127.0.0.1; Port = 1111; Database = Archive; Pooling = true;",
            options => options.MigrationsAssembly("Archive.Database.PostgreSql"));
        var optionsProvider = new GeneralOptions
        {
            DatabaseProvider = "PostgreSql"
        };
        return new ArchiveDbContext(optionsBuilder.Options, optionsProvider);
    }
}
