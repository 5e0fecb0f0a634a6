/*
 * Implements IWorkerLogger with source-generated LoggerMessage methods for the service-specific
 * events, and inherits the options-manager and base log calls from OptionsManagerLogger.
 */
using static Archive.Enums.DocumentEnums;
using NortaVio.Archive.Configuration.Management.Logging;
using Microsoft.Extensions.Logging;

namespace Archive.SignUpdaterService.Logging;

public partial class WorkerLogger : OptionsManagerLogger<Configuration.Options.SignatureEnhancementOptions>, IWorkerLogger
{
    /// <summary>
    /// The LoggerMessage generator writes through this ILogger field, so the partial methods below
    /// need it.
    /// </summary>
    private readonly ILogger<WorkerLogger> _logger;
    
    public WorkerLogger(ILogger<WorkerLogger> logger) : base(logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Placeholders bind to parameters by name, so renaming oldStatus or newStatus means changing
    /// the template too.
    /// </summary>
    [LoggerMessage(LogLevel.Information, EventId = 8194,
        Message = "Begin containers reset from status {oldStatus} to {newStatus}.")]
    public partial void InformationContainerResetBegin(ContainerStatus oldStatus, ContainerStatus newStatus);

    [LoggerMessage(LogLevel.Information, EventId = 8195,
        Message = "End containers reset from status {oldStatus} to {newStatus}.")]
    public partial void InformationContainerResetEnd(ContainerStatus oldStatus, ContainerStatus newStatus);

    [LoggerMessage(LogLevel.Information, EventId = 8196,
        Message = "Application reload was requested. Reason: {message}")]
    public partial void InformationApplicationReloadRequested(string message);

    [LoggerMessage(LogLevel.Warning, EventId = 12288,
        Message = "Reached the end the function {functionName}().")]
    public partial void WarningReachedFunctionEnd(string functionName);
}
