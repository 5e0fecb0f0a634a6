/*
 * Declares debug messages for certificate thumbprint lookups that find or miss a user or
 * superuser. Only a found user is logged by id and name.
 */
using Archive.Logger;

namespace Archive.DAL.Logging;

public interface INotificationRepositoryLogger : IBaseLogger
{
    void DebugUserNotFound(string certificateThumbprint);
    void DebugSuperuserNotFound(string certificateThumbprint);
    void DebugUserFound(int userId, string userName);
    void DebugSuperuserFound(string certificateThumbprint);
}
