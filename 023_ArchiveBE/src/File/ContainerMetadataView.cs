/*
 * A container quick look plus its storage id and metadata, both required when the object is
 * initialized.
 */
namespace Archive.BE.File;

public class ContainerMetadataView : ContainerQuickLook {
    public required int                     StorageId { get; set; }
    public required Dictionary<string, string> Metadata  { get; set; }
}
