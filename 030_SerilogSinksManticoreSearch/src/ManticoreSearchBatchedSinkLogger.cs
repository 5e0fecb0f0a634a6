/*
 * Provides typed logging calls for the ManticoreSearch sink. The LoggerMessage source generator
 * turns them into level-checked writes: four debug events about bulk inserts, index creation and
 * configuration, and one error event that carries its exception.
 */
using Archive.Logger;
using Microsoft.Extensions.Logging;

namespace Serilog.Sinks.ManticoreSearch;

public partial class ManticoreSearchBatchedSinkLogger(ILogger<ManticoreSearchBatchedSinkLogger> logger) : BaseLogger<ManticoreSearchBatchedSinkLogger>(logger)
{
    /// <summary>
    /// The generated methods write through this ILogger field, and the same logger is also passed
    /// to the base class.
    /// </summary>
    private readonly ILogger<ManticoreSearchBatchedSinkLogger> _logger = logger;

    [LoggerMessage(EventId = 4096, Level = LogLevel.Debug, Message = "Begin ManticoreSearch bulk insert API request.")]
    public partial void DebugBulkInsertBegin();

    [LoggerMessage(EventId = 4097, Level = LogLevel.Debug, Message = "End ManticoreSearch bulk insert API request.")]
    public partial void DebugBulkInsertEnd();

    [LoggerMessage(EventId = 4098, Level = LogLevel.Debug, Message = "Create ManticoreSearch index API.")]
    public partial void DebugCreateIndexApi();

    [LoggerMessage(EventId = 4099, Level = LogLevel.Debug, Message = "Current ManticoreSearch configuration: {Configuration}.")]
    public partial void DebugCurrentConfiguration(string configuration);

    /// <summary>
    /// The exception is logged as the entry's exception, separate from the errorMessage text.
    /// </summary>
    [LoggerMessage(EventId = 16384, Level = LogLevel.Error, Message = "Exception has occurred during ManticoreSearch API request. Details: {ErrorMessage}")]
    public partial void ErrorApiRequest(Exception exception, string errorMessage);
}
