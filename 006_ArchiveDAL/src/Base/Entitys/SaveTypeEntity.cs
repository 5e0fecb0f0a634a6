/*
 * Maps the dictionary of save types; its columns come from BaseEnumEntity.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys;

[Table("dictionary_save_types")]
public class SaveTypeEntity : BaseEnumEntity
{
}
