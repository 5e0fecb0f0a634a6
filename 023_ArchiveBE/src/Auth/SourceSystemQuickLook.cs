/*
 * Minimal source system view with only an id and a name.
 */
namespace Archive.BE.Auth;

public class SourceSystemQuickLook
{
    public int Id { get; set; }
    public string Name { get; set; } = null!;

}
