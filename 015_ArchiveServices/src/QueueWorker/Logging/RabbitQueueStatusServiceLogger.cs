/*
 * Supplies logging for the queue status service through BaseLogger, passing the injected ILogger
 * to the base constructor.
 */
using Archive.Logger;
using Microsoft.Extensions.Logging;

namespace Archive.Services.QueueWorker.Logging;

public class RabbitQueueStatusServiceLogger : BaseLogger<RabbitQueueStatusServiceLogger>, IRabbitQueueStatusServiceLogger
{
    private readonly ILogger<RabbitQueueStatusServiceLogger> _logger;

    public RabbitQueueStatusServiceLogger(ILogger<RabbitQueueStatusServiceLogger> logger) : base(logger)
    {
        _logger = logger;
    }
}
