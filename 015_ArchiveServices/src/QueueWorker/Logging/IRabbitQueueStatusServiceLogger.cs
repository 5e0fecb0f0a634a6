using Archive.Logger;

namespace Archive.Services.QueueWorker.Logging;

/// <summary>
/// Logger of RabbitQueueStatusService; all its members come from IBaseLogger.
/// </summary>
public interface IRabbitQueueStatusServiceLogger : IBaseLogger
{
}
