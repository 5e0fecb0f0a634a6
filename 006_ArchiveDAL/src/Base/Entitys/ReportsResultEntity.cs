/*
 * Maps a report_results row holding the finished text of one report.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys
{
    [Table("report_results")]
    public class ReportsResultEntity
    {
        [Column("id"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Holds ReportEntity.Id, the database key, not the external Guid.
        /// </summary>
        [Column("report_id")]
        public long ReportId { get; set; }

        [Column("result")]
        public string Result { get; set; }

        public ReportEntity Report { get; set; }
    }
}
