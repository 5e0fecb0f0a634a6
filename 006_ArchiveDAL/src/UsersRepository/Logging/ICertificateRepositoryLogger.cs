/*
 * Declares the same four debug messages as INotificationRepositoryLogger, for thumbprint lookups
 * of users and superusers, in the users repository namespace.
 */
using Archive.Logger;

namespace Archive.DAL.UsersRepository.Logging;

public interface ICertificateRepositoryLogger : IBaseLogger
{
    void DebugUserNotFound(string certificateThumbprint);
    void DebugSuperuserNotFound(string certificateThumbprint);
    void DebugUserFound(int userId, string userName);
    void DebugSuperuserFound(string certificateThumbprint);
}
