/*
 * Maps a report request received by the web service onto the domain report request, carrying over
 * the start and end dates of the covered period unchanged.
 */
using Archive.BE.RequestModels;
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
            // Both dates are copied as given, with no check of their order.
            return new ReportRequest
            {
                DateFrom = request.DateFrom,
                DateTo = request.DateTo
            };
        }
    }
}
