using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys
{
  [Table("document_signatures")]
  public class SignatureEntity
  {
    /// <summary>
    /// Идентификатор записи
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
    /// Хэш-код документа
    /// </summary>
    [Column("hash")]
    [Required]
    [StringLength(64)]
    public byte[] DocumentHash { get; set; } = null!;

    /// <summary>
    /// Подпись документа
    /// </summary>
    [Column("sign")]
    public byte[] DocumentSign { get; set; } = null!;

    /// <summary>
    /// Дата обновления информации о подписи
    /// </summary>
    [Column("update_date")]
    public DateTime UpdateDate { get; set; }

    /// <summary>
    /// CN сертификата подписавшего документ.
    /// </summary>
    [Column("signer_certificate_issuer_cn")]
    [StringLength(128)]
    public string SignerCertificateIssuerCn { get; set; } = null!;

    /// <summary>
    /// Контейнер.
    /// </summary>
    public ContainerEntity Document { get; set; } = null!;
  }
}
