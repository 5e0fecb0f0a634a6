using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys
{
  [Table("document_history")]
  public class DocumentHistoryEntity
  {
    /// <summary>
    /// Идентификатор
    /// </summary>
    [Column("id")]
    [Key]
    public int Id { get; set; }

    /// <summary>
    /// Идентификатор документа
    /// </summary>
    [Column("document_id")]
    public Guid DocumentId { get; set; }

    /// <summary>
    /// Навигационное свойство документа.
    /// </summary>
    public ContainerEntity? Document { get; set; }

    /// <summary>
    /// Идентификатор системы-источника
    /// </summary>
    [Column("source_system_id")]
    public int? SourceSystemId { get; set; }

    /// <summary>
    /// Навигационное свойство системы-источника.
    /// </summary>
    public SourceSystemEntity? SourceSystem { get; set; }

    /// <summary>
    /// Действие
    /// </summary>
    [Column("action_name")]
    public string? Action { get; set; }

    /// <summary>
    /// Уточнение действия
    /// </summary>
    [Column("action_details")]
    public string? ActionDetails { get; set; }

    /// <summary>
    /// Дата действия
    /// </summary>
    [Column("action_date")]
    public DateTime? ActionDate { get; set; }

    /// <summary>
    /// Новый статус документа
    /// </summary>
    [Column("new_status")]
    public int? NewStatus { get; set; }

    public DocumentHistoryEntity()
    {
      ActionDate = DateTime.Now;
    }
  }
}
