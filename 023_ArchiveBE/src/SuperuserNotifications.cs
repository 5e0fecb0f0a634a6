/*
 * Superuser notification records: a creation request, and a per-superuser notification whose
 * status can move to Read.
 */
using Archive.Enums;

namespace Archive.BE;

public class SuperuserNotificationCreateRequest {
    public required string         Content            { get; set; }
    public required DateTimeOffset Created            { get; set; }
    public required int            CreatedSuperuserId { get; set; }
}

public class SuperuserNotification {
    public required int                SuperuserId         { get; set; }
    public required int                NotificationId      { get; set; }
    public required string             Content             { get; set; }
    public required NotificationStatus Status              { get; set; }
    public required DateTimeOffset     Created             { get; set; }
    public          DateTimeOffset?    Read                { get; set; }


    /// <summary>
    /// Calling this more than once changes nothing after the first time. Once Status is Read, later
    /// calls return early, so Read keeps the first time passed in.
    /// </summary>
    public void MarkAsRead(DateTimeOffset now) {
        if (Status == NotificationStatus.Read) return;

        Status = NotificationStatus.Read;
        Read   = now;
    }
}
