/*
 * Reads raw queue statuses from the queue status service and turns each one into a QueueStatus
 * that keeps only the queue name and message count.
 */
using Archive.BE.LogModels;
using Archive.Services.QueueWorker;
using Microsoft.Extensions.Logging;

namespace Archive.BL.Monitoring;

public class MonitoringBl : IMonitoringBl
{
    private readonly IQueueStatusService _queueStatusService;
    private readonly ILogger<MonitoringBl> _logger;

    public MonitoringBl(IQueueStatusService queueStatusService, ILogger<MonitoringBl> logger)
    {
        _queueStatusService = queueStatusService;
        _logger = logger;
    }

    public async Task<List<QueueStatus>> GetQueueStatuses()
    {
        var rawQueueStatuses = await _queueStatusService.GetQueueStatuses();

        // Keeps the service's order. An empty result from the service gives an empty list.
        return rawQueueStatuses
            .Select(x => new QueueStatus(x.Name, x.Messages))
            .ToList();
    }
}
