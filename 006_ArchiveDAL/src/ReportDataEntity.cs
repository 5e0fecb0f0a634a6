/*
 * Holds report figures for one request, storage and user. These three columns form the key, so
 * that combination appears only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;


namespace Archive.DAL;

[Table("report_data")]
[PrimaryKey(nameof(ReportRequestId), nameof(StorageId), nameof(UserId))]
public class ReportDataEntity
{
    [Column("report_request_id")]
    public string ReportRequestId { get; set; } = null!;

    /// <summary>
    /// Under Entity Framework naming rules, ReportRequestId is the foreign key for this navigation.
    /// </summary>
    public ReportRequestEntity ReportRequest { get; set; } = null!;

    [Column("storage_id")]
    public int StorageId { get; set; }

    [Column("user_id")]
    public int UserId { get; set; }

    /// <summary>
    /// The count columns are nullable, so a row can exist without figures.
    /// </summary>
    [Column("container_amount_archived")]
    public long? ContainerAmountArchived { get; set; }

    [Column("container_amount_error")]
    public long? ContainerAmountError { get; set; }

    [Column("container_amount_other")]
    public long? ContainerAmountOther { get; set; }

    [Column("container_amount_total")]
    public long? ContainerAmountTotal { get; set; }
}
