/*
 * Typed log messages for the report controller: two debug events around a report deletion and two
 * error events for rejected storage id lists. The method bodies are generated from the
 * LoggerMessage attributes.
 */
using Archive.Logger;
using Microsoft.Extensions.Logging;

namespace Archive.AdminApi.Controllers;

public partial class ReportControllerLogger : BaseLogger<ReportController>
{
    /// <summary>
    /// The generated logging methods write through this logger, and the constructor also passes the
    /// same logger to the base class.
    /// </summary>
    private ILogger<ReportController> _logger;
    
    public ReportControllerLogger(ILogger<ReportController> logger) : base(logger)
    {
        _logger = logger;
    }
    
    [LoggerMessage(
        EventId = 4096,
        Level = LogLevel.Debug,
        Message = "Begin deleting report {reportId}.")]
    public partial void DebugDeletionBegin(string reportId);
    
    [LoggerMessage(
        EventId = 4097,
        Level = LogLevel.Debug,
        Message = "End deleting report {reportId}.")]
    public partial void DebugDeletionEnd(string reportId);

    /// <summary>
    /// Storage ids arrive as one preformatted string, so the caller decides how the list is joined.
    /// </summary>
    [LoggerMessage(
        EventId = 16384,
        Level = LogLevel.Error,
        Message = "User {userId} requested not manageable storages: {storageIds}.")]
    public partial void ErrorForbiddenStorage(int userId, string storageIds);
    
    [LoggerMessage(
        EventId = 16385,
        Level = LogLevel.Error,
        Message = "Got empty or null storage ids list.")]
    public partial void ErrorEmptyStorageIds();
}
