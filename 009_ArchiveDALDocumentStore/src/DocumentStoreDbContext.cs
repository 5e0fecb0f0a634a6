using Archive.DAL.Common.Models.Configuration;
using Archive.DAL.DocumentStore.Entities;
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.DocumentStore
{
  /// <summary>
  /// Context of one document-store database of the CA archive.
  /// </summary>
  public class DocumentStoreDbContext : DbContext
  {
    public DatabaseProvider DatabaseProvider { get; }

    /// <summary>
    /// Connection string the context was built with.
    /// </summary>
    public string ConnectionString => Database.GetConnectionString();

    /// <summary>
    /// Configuration of the database: one row holding its identifier.
    /// </summary>
    public DbSet<ConfigurationEntity> Configuration { get; set; }

    /// <summary>
    /// Information about the stored documents.
    /// </summary>
    public DbSet<DocumentInfoEntity> DocumentInfos { get; set; }

    public DocumentStoreDbContext(DbContextOptions<DocumentStoreDbContext> options, DatabaseProvider databaseProvider)
      : base(options)
    {
      DatabaseProvider = databaseProvider;
    }

    /// <inheritdoc cref="DbContext.OnModelCreating(ModelBuilder)"/>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
      if (DatabaseProvider == DatabaseProvider.Oracle)
      {
        // BLOB - для массива байт бинарных данных
        modelBuilder
          .Entity<DocumentInfoEntity>()
          .Property(x => x.Content)
          .HasColumnType("BLOB");
      }
    }
  }
}
