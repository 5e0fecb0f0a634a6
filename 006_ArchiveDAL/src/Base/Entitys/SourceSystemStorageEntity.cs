/*
 * Maps the link between a source system and a storage; each link can hold its own set of claims.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys;

[Table("source_system_storages")]
public class SourceSystemStorageEntity
{
    [Column("id")]
    [Key]
    public int Id { get; set; }
    
    /// <summary>
    /// This foreign key pairs with the Storage navigation by the NavigationName plus Id convention.
    /// </summary>
    [Column("storage_id")]
    public int StorageId { get; set; }
    
    public StorageEntity? Storage { get; set; }
    
    [Column("source_system_id")]
    public int SourceSystemId { get; set; }
    
    public SourceSystemEntity? SourceSystem { get; set; }
    
    /// <summary>
    /// The collection stays null unless it is loaded, for example with Include.
    /// </summary>
    public IEnumerable<SourceSystemStorageClaimEntity>? SourceSystemStorageClaims { get; set; }
}
