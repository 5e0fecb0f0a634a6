/*
 * Returns the status of each monitored queue.
 */
using Archive.BE.LogModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archive.BL.Monitoring;

public interface IMonitoringBl
{
    Task<List<QueueStatus>> GetQueueStatuses();
}
