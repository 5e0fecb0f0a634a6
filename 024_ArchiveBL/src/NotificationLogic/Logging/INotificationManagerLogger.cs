/*
 * Logging contract for notification delivery: successful receipt, use of a legacy address,
 * deserialization failures with the raw message, and two kinds of server error with the target
 * address.
 */
using Archive.Logger;
using System;

namespace Archive.BL.NotificationLogic.Logging;

public interface INotificationManagerLogger : IBaseLogger
{
    void DebugNotificationReceivedSuccessfully();
    void WarningLegacyNotificationAddressUsed();
    void ErrorNotificationDeserialization(Exception exception, string serializedMessage);
    void ErrorServerRejected(Exception exception, string notificationAddress);
    void ErrorServerGeneric(Exception exception, string notificationAddress);
}
