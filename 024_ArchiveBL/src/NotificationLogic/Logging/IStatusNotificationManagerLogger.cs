/*
 * Adds events for resending a status notification and for dropping it.
 */
using Archive.Logger;

namespace Archive.BL.NotificationLogic.Logging;

public interface IStatusNotificationManagerLogger : INotificationManagerLogger
{
    void InformationResendingNotification();
    void InformationNotificationDropped();
}
