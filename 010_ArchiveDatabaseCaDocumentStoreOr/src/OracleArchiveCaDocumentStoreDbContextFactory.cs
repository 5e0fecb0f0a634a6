/*
 * Lets the Entity Framework Core command-line tools build the document store context when no
 * application host is present, for example when adding or applying migrations. It configures the
 * Oracle provider with a fixed connection string and points migrations at this assembly.
 */
using Archive.DAL.DocumentStore;
using Archive.DAL.Common.Models.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Oracle.EntityFrameworkCore;

namespace Archive.Database.Ca.DocumentStore.Oracle
{
    internal class OracleArchiveCaDocumentStoreDbContextFactory : IDesignTimeDbContextFactory<DocumentStoreDbContext>
    {
        public DocumentStoreDbContext CreateDbContext(string[] args)
        {
            var builder = new DbContextOptionsBuilder<DocumentStoreDbContext>();

            // MigrationsAssembly makes the tooling look for migrations in this assembly and write
            // new ones here. Without it, the tooling would use the assembly that defines the
            // context.
            builder.UseOracle("User ID=test; Password=password; Data Source=ORCL;", options =>
              options.MigrationsAssembly("Archive.Database.Ca.DocumentStore.Oracle"));

            return new DocumentStoreDbContext(builder.Options, DatabaseProvider.Oracle);
        }
    }
}
