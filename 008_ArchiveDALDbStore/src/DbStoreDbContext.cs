namespace Archive.DAL.DbStore;

using Microsoft.EntityFrameworkCore;
using Archive.DAL.DbStore.Entities;
using Archive.Enums.DbStore;
using Archive.Helpers;

/// <summary>
/// Provides EF database context for DbStore database
/// </summary>
public class DbStoreDbContext : DbContext
{

    /// <summary>
    /// Strongly typed search DBs
    /// </summary>
    public DbSet<DbLinkEntity> DbLinks { get; set; }

    /// <summary>
    /// Strongly typed database availabilities
    /// </summary>
    public DbSet<DbAvailabilityEntity> DbAvailabilities { get; set; }

    /// <summary>
    /// Strongly typed documents metadata
    /// </summary>
    public DbSet<DocumentDatabaseEntity> DocumentDatabases { get; set; }

    /// <summary>
    /// Constructor for db context.
    /// </summary>
    public DbStoreDbContext(DbContextOptions<DbStoreDbContext> options) : base(options) { }

    /// <inheritdoc />
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Seeds the availability dictionary table with one row per DbAvailability member, so the
        // table always matches the enum after a migration; adding or renumbering a member changes
        // the seed data.
        modelBuilder.Entity<DbAvailabilityEntity>().HasData(GetValuesShort<DbAvailability, DbAvailabilityEntity>());
    }

    /// <summary>
    /// Get short values from enum
    /// </summary>
    private static IEnumerable<TEntity> GetValuesShort<TEnum, TEntity>()
        where TEnum : Enum, IConvertible
        where TEntity : BaseEnumEntity, new()
    {
        // Enum.GetValues returns members in ascending numeric order, so rows are produced in that
        // order.
        var values = (TEnum[])Enum.GetValues(typeof(TEnum));
        foreach (var value in values)
        {
            var entity = new TEntity();
            // ToInt16 requires every underlying value to fit in a short; a member outside
            // -32768..32767 throws OverflowException.
            entity.Id = value.ToInt16(null);
            // Label is the member name, so renaming a member changes the seeded label.
            entity.Label = value.ToString();
            entity.Description = value.GetDescription();
            yield return entity;
        }
    }
}
