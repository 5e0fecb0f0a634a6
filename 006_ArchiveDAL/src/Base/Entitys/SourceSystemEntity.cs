/*
 * Maps one row of source_systems together with its navigations. These are an optional certificate
 * and lists of storage links, containers, document links and history records. The lists start as
 * null! and hold values only once EF Core loads or fixes them up.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys;

/// <summary>
/// Source system (client information system); soft-deleted through IsDeleted.
/// </summary>
[Table("source_systems")]
public class SourceSystemEntity
{
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("name")]
    public string? Name { get; set; }

    [Column("notification_address")]
    public string? NotificationAddress { get; set; }

    [Column("is_deleted")]
    public bool IsDeleted { get; set; }

    public SourceSystemCertificateEntity? Certificate { get; set; }

    public List<SourceSystemStorageEntity> SourceSystemStorages { get; set; } = null!;

    public List<ContainerEntity> Documents { get; set; } = null!;

    public List<DocumentLinkEntity> DocumentLinks { get; set; } = null!;

    public List<DocumentHistoryEntity> HistoryRecords { get; set; } = null!;
}
