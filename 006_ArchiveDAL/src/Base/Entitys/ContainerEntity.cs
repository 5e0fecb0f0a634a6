using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using static Archive.Enums.DocumentEnums;

namespace Archive.DAL.Base.Entitys
{
  [Table("documents")]
  public class ContainerEntity
  {
    /// <summary>
    /// Идентификатор документа
    /// </summary>
    [Column("id")]
    [Key]
    public Guid Id { get; set; }

    /// <summary>
    /// Ключ хранилища
    /// </summary>
    [Column("storage_id")]
    public int StorageId { get; set; }

    /// <summary>
    /// Навигационное свойство контейнера к хранилищу.
    /// </summary>
    public StorageEntity? Storage { get; set; }

    /// <summary>
    /// Идентификатор системы-источника
    /// </summary>
    [Column("source_system_id")]
    public int SourceSystemId { get; set; }

    /// <summary>
    /// Навигационное свойство контейнера к Системе-источнику.
    /// </summary>
    public SourceSystemEntity? SourceSystem { get; set; }

    /// <summary>
    /// Статус документа
    /// </summary>
    [Column("status")]
    public ContainerStatus Status { get; set; }

    /// <summary>
    /// Тип сохранения
    /// </summary>
    [Column("save_type")]
    public ContainerSaveType SaveType { get; set; }

    /// <summary>
    /// Архивировать до (дата)
    /// </summary>
    [Column("archive_until")]
    public DateTime? ArchiveUntil { get; set; }

    /// <summary>
    /// Дата последних изменений
    /// </summary>
    [Column("modified")]
    public DateTime? Modified { get; set; }

    /// <summary>
    /// Дата создания записи
    /// </summary>
    [Column("created")]
    public DateTime Created { get; set; }

    /// <summary>
    /// Удален
    /// </summary>
    [Column("is_deleted")]
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Наименование документа (контейнера)
    /// </summary>
    [Column("document_name")]
    public string? DocumentName { get; set; }

    /// <summary>
    /// Наименование типа документов провайдера
    /// </summary>
    [Column("document_type")]
    public string? DocumentType { get; set; }

    /// <summary>
    /// Наименование ТНД (реестра)
    /// </summary>
    [Column("structure_name")]
    public string? StructureName { get; set; }

    /// <summary>
    /// Дата создания записи системой-источником
    /// </summary>
    [Column("source_system_create_date")]
    public DateTime SourceSystemCreateDate { get; set; }

    /// <summary>
    /// Список подписей, ассоциированных с контейнером.
    /// </summary>
    public List<SignatureEntity> Signatures { get; set; }

    /// <summary>
    /// Лента истории событий по Контейнеру (документу).
    /// </summary>
    public List<DocumentHistoryEntity> HistoryRecords { get; set; } = null!;

    /// <summary>
    /// Метаданные контейнера.
    /// </summary>
    public List<ContainerMetadataEntity> Metadata { get; set; } = null!;
  }
}
