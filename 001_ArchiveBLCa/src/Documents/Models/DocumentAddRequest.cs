/*
 * Carries one document to write, with its container, size class, content and optional plugin.
 */
namespace Archive.BL.Ca.Documents.Models;

public partial class DocumentAddRequest
{
    public Guid ContainerId { get; set; }

    public bool SmallFile { get; set; }

    public Stream ContentStream { get; set; } = null!;

    public string? PluginName { get; set; }
}
