/*
 * Maps a row of the reports table. A row holds a database-generated key, the Guid handed to
 * clients, type, status, owning source system, parameters and a link to its stored result.
 */
using static Archive.Enums.DocumentEnums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys
{
    [Table("reports")]
    public class ReportEntity
    {
        [Column("id"), Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Repositories find rows by this Guid, never by Id.
        /// </summary>
        [Column("external_id")]
        public Guid ExternalId { get; set; }

        [Column("report_type")]
        public ReportTypeEnum ReportType { get; set; }

        [Column("status")]
        public ReportStatusEnum ReportStatus { get; set; }

        [Column("source_system_id")]
        public int SourceSystemId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("delete_date")]
        public DateTime? DeleteDate { get; set; }

        [Column("parameters")]
        public string Parameters { get; set; }

        /// <summary>
        /// Single reference to the result row whose ReportId equals this Id.
        /// </summary>
        public ReportsResultEntity ReportResult { get; set; }
        public SourceSystemEntity SourceSystem { get; set; }
    }
}
