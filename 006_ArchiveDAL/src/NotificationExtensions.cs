/*
 * Converts between notice link entities and SuperuserNotification domain objects. Time values are
 * stored as Unix seconds, so fractions of a second are lost on the way in, and values read back
 * carry a zero offset.
 */
using Archive.BE;
using Archive.DAL.Base.Entitys;

namespace Archive.DAL;

public static class NotificationExtensions
{
    public static SuperuserNotification ToEntity(this SuperuserNotificationEntity entity) =>
        new SuperuserNotification
        {
            Content = entity.Notification.Content,
            NotificationId = entity.NotificationId,
            SuperuserId = entity.SuperuserId,
            Created = DateTimeOffset.FromUnixTimeSeconds(entity.Notification.Created),
            Read = entity.Read == null ? null : DateTimeOffset.FromUnixTimeSeconds((long)entity.Read),
            Status = (NotificationStatus)entity.Status
        };
    
    public static SuperuserNotification ToDomain(this SuperuserNotificationEntity entity)
    {
        if (entity.Notification == null) {
            throw new InvalidOperationException("Not enough information to construct SuperuserNotification from SuperuserNotificationEntity.");
        }
        
        return new SuperuserNotification
        {
            Content = entity.Notification.Content,
            NotificationId = entity.NotificationId,
            SuperuserId = entity.SuperuserId,
            Created = DateTimeOffset.FromUnixTimeSeconds(entity.Notification.Created),
            Read = entity.Read == null ? null : DateTimeOffset.FromUnixTimeSeconds((long)entity.Read),
            Status = (NotificationStatus)entity.Status
        };
    
    }

    /// <summary>
    /// Carries only the link's key, read time and status, with no content or creation time.
    /// </summary>
    public static SuperuserNotificationEntity ToDomainShallow(this SuperuserNotification domain) =>
        new SuperuserNotificationEntity
        {
            NotificationId = domain.NotificationId,
            SuperuserId = domain.SuperuserId,
            Read = domain.Read?.ToUnixTimeSeconds(),
            Status = (int)domain.Status
        };
}
