using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys
{
  /// <summary>
  /// Сущность записи в справочнике прав доступа.
  /// </summary>
  [Table("dictionary_claims")]
  public class ClaimEntity : BaseEnumEntity
  {
    /// <summary>
    /// Заявки подписки хранилища данных на данные продукта.
    /// </summary>
    public List<SourceSystemStorageClaimEntity> SourceSystemStorageClaims { get; set; } = null!;
  }
}
