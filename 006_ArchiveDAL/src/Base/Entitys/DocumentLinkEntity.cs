using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys
{
  [Table("document_links")]
  public class DocumentLinkEntity
  {
    /// <summary>
    /// Идентификатор
    /// </summary>
    [Column("id")]
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public long Id { get; set; }

    /// <summary>
    /// Идентификатор документа
    /// </summary>
    [Column("document_id")]
    public Guid DocumentId { get; set; }

    /// <summary>
    /// Ссылка на загрузку\выгрузку документа
    /// </summary>
    [Column("link")]
    public string DocumentLink { get; set; } = null!;

    /// <summary>
    /// Статус загрузки документа
    /// </summary>
    [Column("is_loaded")]
    public bool IsLoaded { get; set; }

    /// <summary>
    /// Идентификатор системы-источника
    /// </summary>
    [Column("source_system_id")]
    public int SourceSystemId { get; set; }

    /// <summary>
    /// Ссылка на выгрузку подписи документа
    /// </summary>
    [Column("signature_link")]
    public string? SignatureLink { get; set; }

    /// <summary>
    /// Навигационное свойство Системы-источника.
    /// </summary>
    public SourceSystemEntity? SourceSystem { get; set; }
  }
}
