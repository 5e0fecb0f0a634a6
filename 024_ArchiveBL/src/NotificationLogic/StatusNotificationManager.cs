using Archive.BE.Notifications;
using Archive.BL.NotificationLogic.Logging;
using Archive.DAL.DocumentRepository;
using Archive.DAL.UsersRepository;
using static Archive.Enums.DocumentEnums;
using Archive.Services.MessageBroker.Consumer;

namespace Archive.BL.NotificationLogic;

/// <summary>
///     Notification about status change.
/// </summary>
public class StatusNotificationManager : NotificationManager<StatusNotification>
{
    /// <summary>
    ///     The archive container repository.
    /// </summary>
    private readonly IContainerRepository _containers;

    /// <summary>
    ///     The logger provider instance.
    /// </summary>
    private readonly IStatusNotificationManagerLogger _logger;

    /// <summary>
    ///     Constructor.
    /// </summary>
    /// <param name="containers">The container repository.</param>
    /// <param name="users">The archive user repository.</param>
    /// <param name="logger">The logger provider instance.</param>
    public StatusNotificationManager(IContainerRepository containers, IUserRepository users, IStatusNotificationManagerLogger logger) : base(users, logger)
    {
        // The same logger instance is also passed to the base class through its
        // INotificationManagerLogger interface.
        _containers = containers;
        _logger = logger;
    }

    /// <inheritdoc />
    public async override Task<NotificationResult> Notify(IConsumer consumer, NotificationQueueMessage<StatusNotification> notification)
    {
        using var _ = _logger.BeginFunctionScope(nameof(Notify));
        _logger.DebugFunctionBegin(nameof(Notify));

        // Receive user id (if not specified)
        notification.UserId ??= await _containers.GetUserIdAsync(notification.Message.ContainerId);

        // Let's send a notification
        NotificationResult result = await base.Notify(consumer, notification);
        // Only Sent and Dropped are written to history; Failed only requeues, so retries leave no
        // history entry.
        switch (result)
        {
            // Any other result value falls through with no action.
            case NotificationResult.Sent:

                _logger.DebugNotificationReceivedSuccessfully();

                // Add notification receipt confirmation to the history.
                await _containers.AddContainerHistoryAsync(
                    notification.Message.ContainerId,
                    notification.UserId,
                    "Уведомление получено",
                    "Уведомление об обновлении статуса принято.",
                    null
                );
                break;

            case NotificationResult.Failed:

                _logger.InformationResendingNotification();

                // Resend notification with delayed queue
                consumer.PublishDelayed(notification);
                break;

            // Dropped also covers a container with no user, since the address lookup then uses the
            // resolved id.
            case NotificationResult.Dropped:

                _logger.InformationNotificationDropped();

                // Add notification dropping information to the history.
                await _containers.AddContainerHistoryAsync(
                    notification.Message.ContainerId,
                    notification.UserId,
                    "Уведомление сброшено",
                    "Уведомление об обновлении статуса сброшено, так как адрес для уведомлений был удалён.",
                    null
                );
                break;
        }

        _logger.DebugFunctionEnd(nameof(Notify));
        return result;
    }
}
