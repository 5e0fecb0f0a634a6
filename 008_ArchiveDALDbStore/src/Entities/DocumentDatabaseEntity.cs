namespace Archive.DAL.DbStore.Entities;

using System.ComponentModel.DataAnnotations.Schema;

/// <summary>
/// Links document to database
/// </summary>
[Table("document_databases")]
public class DocumentDatabaseEntity
{
    /// <summary>
    /// Existence verifier
    /// </summary>
    [Column("id")]
    public string? Id { get; set; }

    /// <summary>
    /// Unique document identifier
    /// </summary>
    [Column("document_id")]
    public string? DocumentId { get; set; }

    /// <summary>
    /// Related database identifier
    /// </summary>
    [Column("database_id")]
    [ForeignKey("DbLink")]
    public int DatabaseId { get; set; }
    
    /// <summary>
    /// Navigation property for database
    /// </summary>
    public DbLinkEntity? DbLink { get; set; }
}
