/*
 * Full source system record: the id and name plus storage claims, notification address and
 * certificate.
 */
namespace Archive.BE.Auth;

public class SourceSystem : SourceSystemQuickLook
{
    public List<StorageClaims> StorageClaims { get; set; } = null!;
    public string NotificationAddress { get; set; } = null!;
    public Certificate Certificate { get; set; } = null!;
}
