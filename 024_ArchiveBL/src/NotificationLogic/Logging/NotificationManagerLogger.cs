/*
 * Log methods for notification managers, built with the LoggerMessage source generator, which
 * supplies the body of each partial method. Event ids are grouped by level in hexadecimal bands:
 * 0x1000 for debug, 0x3000 for warning and 0x4000 for error, with consecutive offsets inside a
 * band. The generic parameter only separates the logger category for each message type.
 */
using Archive.Logger;
using Microsoft.Extensions.Logging;

namespace Archive.BL.NotificationLogic.Logging;

public partial class NotificationManagerLogger<T> : BaseLogger<NotificationManagerLogger<T>>, INotificationManagerLogger
{
    private readonly ILogger<NotificationManagerLogger<T>> _logger;

    public NotificationManagerLogger(ILogger<NotificationManagerLogger<T>> logger) : base(logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// The debug band at 0x1000 sits below the Information band at 0x2000 used by the derived
    /// status logger.
    /// </summary>
    [LoggerMessage(
        EventId = 4096, // 0x1000
        Level = LogLevel.Debug,
        Message = "Notification was received successfully by the server.")]
    public partial void DebugNotificationReceivedSuccessfully();

    #region Warning (0x3000..0x3999)

    [LoggerMessage(
        EventId = 0x3000,
        Level = LogLevel.Warning,
        Message = "Legacy notification address is being used.")]
    public partial void WarningLegacyNotificationAddressUsed();

    #endregion

    #region Error (0x4000..0x4999)

    [LoggerMessage(
        EventId = 0x4000,
        Level = LogLevel.Error,
        Message = "Error during notification deserialization. Serialized message: {serializedMessage}.")]
    public partial void ErrorNotificationDeserialization(Exception exception, string serializedMessage);

    [LoggerMessage(
        EventId = 0x4000 + 1,
        Level = LogLevel.Error,
        Message = "Server rejected notification. Notification address: {notificationAddress}.")]
    public partial void ErrorServerRejected(Exception exception, string notificationAddress);

    /// <summary>
    /// The text is the same as ErrorServerRejected, so only the event id 0x4001 versus 0x4002 tells
    /// the two outcomes apart.
    /// </summary>
    [LoggerMessage(
        EventId = 0x4000 + 2,
        Level = LogLevel.Error,
        Message = "Server rejected notification. Notification address: {notificationAddress}.")]
    public partial void ErrorServerGeneric(Exception exception, string notificationAddress);

    #endregion
}
