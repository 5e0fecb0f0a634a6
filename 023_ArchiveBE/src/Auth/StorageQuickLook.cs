/*
 * Minimal storage view with an id and a name.
 */
namespace Archive.BE.Auth;

public class StorageQuickLook
{
    public int Id { get; set; }
    public string Name { get; set; } = null!;
}
