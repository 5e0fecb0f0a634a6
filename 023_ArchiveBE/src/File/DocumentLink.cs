/*
 * Links for one document: its id, name, storage and source-system ids, a document link and a list
 * of signature links.
 */
namespace Archive.BE.File;

public class DocumentLink {
    public Guid              Id              { get; set; }
    public string?           Name            { get; set; }
    public int               StorageId       { get; set; }
    public int               SourceSystemId  { get; set; }
    public Uri               DocLink         { get; set; }
    public List<Uri>         DocumentSignLinks      { get; set; }
}
