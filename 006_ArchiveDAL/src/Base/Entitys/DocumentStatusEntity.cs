/*
 * Maps the dictionary of document statuses; its columns come from BaseEnumEntity.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys;

[Table("dictionary_document_statuses")]
public class DocumentStatusEntity : BaseEnumEntity
{
}
