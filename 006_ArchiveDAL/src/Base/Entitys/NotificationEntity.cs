/*
 * Maps a stored notification message, which superusers are linked to through
 * SuperuserNotificationEntity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys;

[Table("notifications")]
public class NotificationEntity
{
    [Column("id")]
    [Key]
    public int Id { get; set; }
    
    [Column("content")]
    public required string Content { get; set; }
    
    /// <summary>
    /// Because the property is required, every object initializer must set it.
    /// </summary>
    [Column("created")]
    public required long Created { get; set; }
}
