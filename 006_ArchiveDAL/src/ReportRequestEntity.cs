/*
 * Maps a report request to a table, storing its Guid as text and its dates as Unix seconds.
 * Storage ids are not stored on the request itself. They are rebuilt from its report data rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Archive.BE;


namespace Archive.DAL;

[Table("report_requests")]
public class ReportRequestEntity
{
    [Key]
    [Column("id")]
    public string Id { get; set; } = null!;

    [Column("created")] public long Created { get; set; }

    [Column("aligned_final_date")]
    public long AlignedFinalDate { get; set; }

    [Column("status")] public int Status { get; set; }

    public List<ReportDataEntity> ReportDatas { get; set; } = null!;
    
    public static ReportRequestEntity FromDomain(ReportRequest domain) => new ReportRequestEntity
    {
        Id = domain.Id.ToString(),
        Status = (int)domain.Status,
        Created = domain.Created.ToUnixTimeSeconds(),
        AlignedFinalDate = domain.AlignedFinalDate.ToUnixTimeSeconds()
    };

    
    
    public ReportRequest ToDomain()
    {
        // The rows must be loaded with the request, or the storage list could not be built.
        if (ReportDatas == null)
        {
            throw new InvalidOperationException("Not enough data for entity-domain conversion. Missing property ReportDatas.");
        }
         return new ReportRequest
        {
            Id = Guid.Parse(Id),
            Created = DateTimeOffset.FromUnixTimeSeconds(Created),
            Status = (ReportStatus)Status,
            AlignedFinalDate = DateTimeOffset.FromUnixTimeSeconds(AlignedFinalDate),
            StorageIds = ReportDatas
                .Select(x => x.StorageId)
                .Distinct()
                .ToList()
        };
    }
}
