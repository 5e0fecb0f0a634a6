using Archive.Services.MessageBroker.Common;

namespace Archive.BL.NotificationLogic;

/// <summary>
///     Message notification model.
/// </summary>
/// <typeparam name="T">Message for rabbitMQ.</typeparam>
public class NotificationQueueMessage<T> : IQueueMessage
{
    /// <summary>
    ///     Callback address.
    /// </summary>
    /// <remarks>For compatibility.</remarks>
    [Obsolete("This address is taken from the User settings. This field is left for compatibility.")]
    public Uri Address { get; set; } = null!;

    /// <summary>
    ///     Notification recipient.
    /// </summary>
    public int? UserId { get; set; }

    /// <summary>
    ///     Message.
    /// </summary>
    public required T Message { get; set; }

    /// <inheritdoc />
    public string GetExchange()
    {
        // Exchange and queue names are fixed for every message type.
        return "archive.notifications.exchange";
    }

    /// <inheritdoc />
    public string GetQueue()
    {
        return "archive.notifications.queue";
    }
}
