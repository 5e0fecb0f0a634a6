/*
 * Notification read states with display text. Unread is 1, so Read is 2.
 */
using System.ComponentModel;

namespace Archive.BE
{
    public enum NotificationStatus
    {
        [Description("Не прочитано")]
        Unread = 1,
            
        [Description("Прочитано")]
        Read
    }
}
