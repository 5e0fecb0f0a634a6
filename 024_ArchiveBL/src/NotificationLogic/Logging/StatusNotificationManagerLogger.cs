/*
 * Extends the generic notification logger for status notifications with Information events in the
 * 0x2000 band that report resend and drop outcomes. It takes two loggers: the one typed for the
 * generic base goes to the base constructor, and one for its own category is kept in its field.
 */
using Archive.BE.Notifications;
using Microsoft.Extensions.Logging;

namespace Archive.BL.NotificationLogic.Logging;

public partial class StatusNotificationManagerLogger : NotificationManagerLogger<StatusNotification>, IStatusNotificationManagerLogger
{
    private readonly ILogger<StatusNotificationManagerLogger> _logger;

    public StatusNotificationManagerLogger(
        ILogger<StatusNotificationManagerLogger> logger,
        ILogger<NotificationManagerLogger<StatusNotification>> internalLogger) : base(internalLogger)
    {
        _logger = logger;
    }

    [LoggerMessage(
        EventId = 0x2000,
        Level = LogLevel.Information,
        Message = "Notification was rejected by the server. Resending with delay.")]
    public partial void InformationResendingNotification();

    /// <summary>
    /// Takes the next id in the 0x2000 band after the resend event.
    /// </summary>
    [LoggerMessage(
        EventId = 0x2000 + 1,
        Level = LogLevel.Information,
        Message = "Notification was dropped.")]
    public partial void InformationNotificationDropped();
}
