/*
 * Declares asynchronous, cancellable data access for report requests and their computed data. It
 * also resolves storage and user names into quick-look lists, and checks counts and view rights
 * against a caller's list of manageable ids. It covers creating, updating, deleting and checking
 * the existence of a request by its string id, and calculating a request's report data.
 */
using Archive.BE;
using Archive.BE.Auth;

namespace Archive.DAL;

public interface IReportRepository
{
    Task<List<StorageQuickLook>> ResolveStorageNamesAsync(CancellationToken cancellationToken);
    Task<List<SourceSystemQuickLook>> ResolveUserNamesAsync(CancellationToken cancellationToken);
    Task<long> CountAsync(List<int> manageable, CancellationToken cancellationToken);
    Task<bool> CanViewReportAsync(string reportId, List<int> manageable, CancellationToken cancellationToken);
    Task<ReportRequest> GetReportRequestAsync(string reportRequestId, CancellationToken cancellationToken);
    Task<ReportData> GetReportDataAsync(string reportRequestId, CancellationToken cancellationToken);
    Task<List<ReportRequest>> GetReportsAsync(ReportFilter filter, CancellationToken cancellationToken);
    /// <summary>
    /// Progress comes back as tuples with named elements that pair a request id with a double, so
    /// callers can poll several requests in one call.
    /// </summary>
    Task<List<(string reportRequestId, double progress)>> GetProgressAsync(List<string> reportRequestIds, CancellationToken cancellationToken);
    Task CalculateAsync(string reportRequestId, CancellationToken cancellationToken);
    Task InitReportDataAsync(ReportRequest request, CancellationToken cancellationToken);
    Task UpdateReportRequestAsync(ReportRequest newReportRequest, CancellationToken cancellationToken);
    Task SaveReportRequestAsync(ReportRequest request, CancellationToken cancellationToken);
    Task DeleteReportAsync(string reportRequestId, CancellationToken cancellationToken);
    Task<bool> ReportRequestExistsByIdAsync(string reportRequestId, CancellationToken cancellationToken);
}
