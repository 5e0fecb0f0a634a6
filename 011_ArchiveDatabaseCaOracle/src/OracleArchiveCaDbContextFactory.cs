/*
 * Gives the Entity Framework design-time tools a DbStoreDbContext bound to Oracle, so its
 * migrations can be generated and applied from this project.
 */
using Archive.DAL.DbStore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Oracle.EntityFrameworkCore;

namespace Archive.Database.Ca.Oracle
{
    class OracleArchiveCaDbContextFactory : IDesignTimeDbContextFactory<DbStoreDbContext>
    {
        public DbStoreDbContext CreateDbContext(string[] args)
        {
            var builder = new DbContextOptionsBuilder<DbStoreDbContext>();
            // The connection string is fixed, and naming this assembly keeps the migrations here
            // rather than in the assembly that defines the context.
            builder.UseOracle("User ID=test; Password=password; Data Source=ORCL;", options => options
                .MigrationsAssembly("Archive.Database.Ca.Oracle"));
            return new DbStoreDbContext(builder.Options);
        }
    }
}
