namespace Archive.DAL.DbStore.Entities;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Archive.Enums.DbStore;

/// <summary>
/// Entity tor connecting to different databases
/// </summary>
[Table("db_links")]
public class DbLinkEntity
{
    /// <summary>
    /// Existence verifier
    /// </summary>
    [Key]
    [Column("id")]
    public int Id { get; set; }

    /// <summary>
    /// Unique database identifier
    /// </summary>
    [Column("database_id")]
    public string? DatabaseId { get; set; }

    /// <summary>
    /// Full db connection
    /// </summary>
    [Column("connection_string")]
    public string? ConnectionString { get; set; }

    /// <summary>
    /// Load status
    /// </summary>
    [Column("availability")]
    public DbAvailability Availability { get; set; }

    /// <summary>
    /// Start period
    /// </summary>
    [Column("from")]
    public DateTime From { get; set; }

    /// <summary>
    /// End period
    /// </summary>
    [Column("to")]
    public DateTime? To { get; set; }
}
