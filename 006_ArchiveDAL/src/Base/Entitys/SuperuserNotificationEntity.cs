/*
 * Maps which superuser got which notification, with read time and status, keyed on the pair.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.Base.Entitys;

[Table("superuser_notifications")]
[PrimaryKey(nameof(SuperuserId), nameof(NotificationId))]
public class SuperuserNotificationEntity
{
    [Column("superuser_id")]
    public required int SuperuserId { get; set; }
    
    public SuperuserEntity? Superuser { get; set; }
    
    [Column("notification_id")]
    public required int NotificationId { get; set; }
    
    public NotificationEntity? Notification { get; set; }
    
    /// <summary>
    /// It is required yet nullable: initializers must assign it, but they may assign null.
    /// </summary>
    [Column("read")]
    public required long? Read { get; set; }
    
    [Column("status")]
    public required int Status { get; set; }
}
