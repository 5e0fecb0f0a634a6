/*
 * Maps a report request received by the web service onto the domain report request: the end date
 * of the covered period becomes the report's final date.
 */
using Archive.BE;
using Archive.Web.Model.Models.ReportModels;

namespace Archive.Web.Model.Extensions
{
    /// <summary>
    /// Методы расширения для <see cref="ApiReportRequest"/>
    /// </summary>
    public static class ApiReportRequestExtensions
    {
        /// <summary>
        /// Преобразование <see cref="ApiReportRequest"/> в <see cref="ReportRequest"/>
        /// </summary>
        /// <param name="request">Представление запроса на формирование отчёта, обращающегося в API</param>
        public static ReportRequest ToDomainObject(this ApiReportRequest request)
        {
            // A new request, queued as the report controller queues one; the domain request has no
            // start date and no storages are named here.
            return new ReportRequest
            {
                Id = Guid.NewGuid(),
                Created = DateTimeOffset.UtcNow,
                Status = ReportStatus.InProgress,
                StorageIds = [],
                AlignedFinalDate = request.DateTo
            };
        }
    }
}
