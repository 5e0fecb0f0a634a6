/*
 * Declares asynchronous storage for superuser notifications, looked up by superuser id; adding can
 * optionally skip its own transaction.
 */
using Archive.BE;

namespace Archive.DAL;

public interface INotificationRepository
{
    Task AddNotificationAsync(SuperuserNotificationCreateRequest notification, bool useTransaction = true);
    Task<List<SuperuserNotification>> GetNotificationsAsync(int superuserId);
    Task<SuperuserNotification> GetNotificationOrDefaultAsync(int superuserId, int notificationId);
    Task Update(SuperuserNotification notification);
}
