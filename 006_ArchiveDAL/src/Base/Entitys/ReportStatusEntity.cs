/*
 * Maps the dictionary of report statuses; its columns come from BaseEnumEntity.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys;

[Table("dictionary_report_statuses")]
public class ReportStatusEntity : BaseEnumEntity
{
}
