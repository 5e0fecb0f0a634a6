/*
 * Stores one key/value metadata pair for a container in the container_metadatas table, linked to
 * its ContainerEntity through ContainerId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.Base.Entitys
{
  /// <summary>
  /// The composite key of ContainerId and Key allows each key at most once per container, while the
  /// same key may repeat across different containers.
  /// </summary>
  [PrimaryKey(nameof(ContainerId), nameof(Key))]
  [Table("container_metadatas")]
  public class ContainerMetadataEntity
  {
    /// <summary>
    /// Идентификатор контейнера.
    /// </summary>
    [Column("container_id")]
    public required Guid ContainerId { get; set; }

    /// <summary>
    /// Контейнер.
    /// </summary>
    public ContainerEntity Container { get; set; } = null!;

    /// <summary>
    /// Ключ.
    /// </summary>
    [Column("key")]
    public required string Key { get; set; }

    /// <summary>
    /// Значение.
    /// </summary>
    [Column("value")]
    public required string Value { get; set; }
  }
}
