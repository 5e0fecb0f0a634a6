/*
 * Maps one row of storages. Documents and SourceSystemStorages list the containers and
 * source-system links that point at it; both start as null! until EF Core loads them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys;

/// <summary>
/// Archive storage; soft-deleted through IsDeleted.
/// </summary>
[Table("storages")]
public class StorageEntity
{
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("name")]
    public string? Name { get; set; }

    [Column("is_deleted")]
    public bool IsDeleted { get; set; }

    public List<ContainerEntity> Documents { get; set; } = null!;

    public List<SourceSystemStorageEntity> SourceSystemStorages { get; set; } = null!;
}
