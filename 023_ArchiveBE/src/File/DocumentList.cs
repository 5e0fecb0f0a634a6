/*
 * One page of container quick looks with an optional total record count.
 */
namespace Archive.BE.File;

public class DocumentList {
    public IEnumerable<ContainerQuickLook>  Documents     { get; set; } = null!;
    public long?                            TotalRecords  { get; set; }
}
