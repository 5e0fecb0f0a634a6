using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys
{
  /// <summary>
  /// Базовая запись таблицы, соответствующей типа enum.
  /// </summary>
  public class BaseEnumEntity
  {
    /// <summary>
    /// Уникальный десятичный ключ типа (Ключ значения перечисляемого типа).
    /// </summary>
    [Column("id")]
    [Key]
    public short Id { get; set; }

    /// <summary>
    /// Уникальный константный в бизнес-логике текстовый ключ.
    /// </summary>
    [Column("label")]
    public string? Label { get; set; }

    /// <summary>
    /// Описание перечисляемого значения. Пользователем не используется.
    /// Необходимо для последующий проверки состоянии запись в базе соответствует состоянию
    /// записи в Архиве во время проектирования программы.
    /// </summary>
    [Column("description")]
    public string? Description { get; set; }
  }
}
