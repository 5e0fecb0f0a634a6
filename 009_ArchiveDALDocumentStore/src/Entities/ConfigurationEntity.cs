using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.DocumentStore.Entities
{
  /// <summary>
  /// Configuration row of a document-store database.
  /// </summary>
  [Table("configuration")]
  public class ConfigurationEntity
  {
    /// <summary>
    /// Identifier of the database, written once when it is registered.
    /// </summary>
    [Column("database_id")]
    [Key]
    public string DatabaseId { get; set; }
  }
}
