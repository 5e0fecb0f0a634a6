using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using NortaVio.Archive.Base;
using BE = Archive.BE;

namespace Archive.DAL.Base.Entitys
{
  [Table("additional_ocsp_services")]
  public class AdditionalOcspServiceEntity
  {
    /// <summary>
    /// ИД сертификата в Архиве.
    /// </summary>
    [Column("id")]
    [Key]
    [StringLength(256)]
    public string Id { get; set; }

    /// <summary>
    /// CN Сертификата УЦ выдавший пользовательский сертификат.
    /// </summary>
    [Column("issuer_certificate_cn")]
    [StringLength(128)]
    public string IssuerCertificateCn { get; set; } = null!;

    /// <summary>
    /// URL OCSP-сервиса для определения статуса сертификата.
    /// </summary>
    [Column("ocsp_url")]
    [StringLength(256)]
    public string OcspUrl { get; set; } = null!;

    /// <summary>
    /// URL TSP-сервиса для создания временных OCSP-ответов.
    /// </summary>
    [Column("tsp_url")]
    [StringLength(256)]
    public string? TspUrl { get; set; }

    /// <summary>
    /// Время последней корректировки в формате UNIX-времени.
    /// </summary>
    [Column("modified")]
    public long Modified { get; set; }

    /// <summary>
    /// Порядок выбора OCSP-ссылки.
    /// </summary>
    [Column("ocsp_url_priority")]
    public int OcspUrlPriority { get; set; }

    /// <summary>
    /// Id пользователя, добавивший ссылку.
    /// NULL для ссылок, загруженных по разрешению из сертификатов.
    /// </summary>
    [Column("user_id")]
    public int? UserId { get; set; }

    public SourceSystemEntity? User { get; set; }


    public BE.Signature.AdditionalService ToDomain() => new()
    {
      Id = Guid.Parse(Id),
      IssuerCn = IssuerCertificateCn,
      OcspUrl = new Uri(OcspUrl, UriKind.RelativeOrAbsolute),
      Modified = DateTimeOffset.FromUnixTimeSeconds(Modified),
      Priority = OcspUrlPriority,
      TspUrl = Option.FromNullable<string, Uri>(TspUrl, x => new Uri(x, UriKind.RelativeOrAbsolute)),
      UserId = Option.FromNullable(UserId)
    };
  }
}
