using Archive.Services.QueueWorker.Models;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archive.Services.QueueWorker;

/// <summary>
/// Reports queue states; an empty list means no custom queues were found.
/// </summary>
public interface IQueueStatusService
{
    /// <summary>
    /// Получает информацию о состоянии кастомных очередей.
    /// </summary>
    /// <returns>Список объектов RawQueueStatus, представляющих состояние кастомных очередей.</returns>
    Task<List<RawQueueStatus>> GetQueueStatuses();
}
