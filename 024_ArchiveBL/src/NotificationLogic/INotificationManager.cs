/*
 * Generic notification contract: parse a raw queue message string into a typed notification, then
 * deliver it through a consumer and report the outcome.
 */
using Archive.Services.MessageBroker.Consumer;
using System.Threading.Tasks;

namespace Archive.BL.NotificationLogic;

public interface INotificationManager<T>
{
    Task<NotificationQueueMessage<T>> DequeueNotification(string message);
    Task<NotificationResult> Notify(IConsumer consumer, NotificationQueueMessage<T> notification);
}

/// <summary>
/// Values start at 1, so the default value 0 matches no named result.
/// </summary>
public enum NotificationResult
{
    Sent = 1,
    Failed = 2,
    Dropped = 3
}
