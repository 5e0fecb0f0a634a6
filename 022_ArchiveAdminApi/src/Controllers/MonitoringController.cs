/*
 * Reports queue sizes with readable names in a fixed display order. Each status from the
 * monitoring logic is copied into a QueueStatusOrdered. Its name is replaced from
 * _beautifyQueueNames and its sort key taken from _sortingKeys, both looked up by the raw queue
 * name. The list is then sorted and returned as plain QueueStatus items.
 */
using Archive.BE.LogModels;
using Archive.BL.Monitoring;
using Archive.Web.Common.Base;
using Archive.Web.Model.BaseWebModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Archive.AdminApi.Controllers
{
    [Route("api/monitoring")]
    public class MonitoringController : BaseApiController
    {
        private readonly IMonitoringBl _monitoringBl;

        public MonitoringController(IMonitoringBl monitoringBl, IHttpContextAccessor context) : base(context)
        {
            _monitoringBl = monitoringBl;
        }

        [HttpGet]
        [Route("queuestatus")]
        public async Task<ActionResult<HandlerResult<List<QueueStatus>>>> GetQueueStatus()
        {
            var originalStatuses = await _monitoringBl.GetQueueStatuses();

            // The query is lazy and runs once, at ToList below. OrderBy is stable, so queues with
            // equal keys keep the order the monitoring logic gave.
            var statuses = originalStatuses.Select(x =>
            {
                var queueNameStatus = new QueueStatusOrdered(x.QueueName, x.QueueSize, 0);

                if (!_beautifyQueueNames.TryGetValue(x.QueueName, out var newQueueName))
                    newQueueName = x.QueueName;
                
                queueNameStatus.QueueName = newQueueName;

                // The lookup uses the raw name, not the replaced one, so both maps must share
                // keys. A queue missing from _sortingKeys gets key 0 and sorts ahead of the known
                // queues: first any unknown queue, then notifications, CA documents and
                // signatures.
                if (_sortingKeys.TryGetValue(x.QueueName, out var key))
                    queueNameStatus.SortingKey = key;
                    
                else  
                    queueNameStatus.SortingKey = 0;

                return queueNameStatus;
            })
            .OrderBy(x => x.SortingKey)
            .Select<QueueStatusOrdered, QueueStatus>(x => x);

            return Ok(HandlerResult<List<QueueStatus>>.Success(statuses.ToList()));
        }

        /// <summary>
        /// Display names for known queues; an unlisted queue keeps its raw name.
        /// </summary>
        private readonly Dictionary<string, string> _beautifyQueueNames = new()
        {
            { QueueNames.ArchiveNotificationsQueue, "Очередь уведомлений об изменении статуса документов" },
            { QueueNames.ArchiveCaDocumentsQueue, "Очередь на сохранение документов в подсистеме Архив УЦ" },
            { QueueNames.ArchiveSignaturesQueue, "Очередь на обработку подписей плагинами" }
        };

        private readonly Dictionary<string, int> _sortingKeys = new()
        {
            { QueueNames.ArchiveNotificationsQueue, 1 },
            { QueueNames.ArchiveCaDocumentsQueue, 2 },
            { QueueNames.ArchiveSignaturesQueue, 3 }
        };

        /// <summary>
        /// Raw queue names used as keys by both maps above.
        /// </summary>
        private class QueueNames
        {
            public const string ArchiveNotificationsQueue = "archive.notifications.queue";
            public const string ArchiveCaDocumentsQueue = "archive.ca.documents.queue";
            public const string ArchiveSignaturesQueue = "archive.signatures.queue";
        }
    }
}
