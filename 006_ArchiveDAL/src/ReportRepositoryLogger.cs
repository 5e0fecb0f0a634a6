/*
 * Logs report repository events through a partial class whose LoggerMessage method body is
 * generated at build time.
 */
using Archive.Logger;
using Microsoft.Extensions.Logging;

namespace Archive.DAL
{
    public partial class ReportRepositoryLogger(ILogger<ReportRepositoryLogger> logger) : BaseLogger<ReportRepositoryLogger>(logger)
    {
        private readonly ILogger<ReportRepositoryLogger> _logger = logger;


        /// <summary>
        /// Emits a warning with event id 12288 and no parameters.
        /// </summary>
        [LoggerMessage(EventId = 12288, Level = LogLevel.Warning, Message = $"Report data is empty.")]
        public partial void WarningReportDataEmpty();
    }
}
