/*
 * Full container model. It extends the quick-look fields with storage and source-system summaries,
 * raw bytes, hashes, signatures, signed-document status, dates, an archive-until date and a string
 * metadata map. The constructor gives Signatures and Hashes empty lists and marks the container
 * available, so code can add to them at once. Documents and Metadata stay null until they are set.
 */
using Archive.BE.Auth;
using Archive.Enums;
using System.Text.Json.Serialization;
using static Archive.Enums.DocumentEnums;

namespace Archive.BE.File;

public class Container : ContainerQuickLook{
    public Container() {
        Signatures         = new List<byte[]>();
        Hashes             = new List<byte[]>();
        IsAvailable        = true;
    }
    public   StorageQuickLook        Storage             { get; set; }
    public   SourceSystemQuickLook   SourceSystem        { get; set; }
    /// <summary>
    /// System.Text.Json skips Content and Documents, so a serialized container carries its hashes
    /// and signatures but not the raw content or document bytes.
    /// </summary>
    [JsonIgnore]
    public   byte[]                  Content             { get; set; }
    public   List<byte[]>            Hashes              { get; set; }
    [JsonIgnore]
    public   List<byte[]>?           Documents           { get; set; }
    public   List<byte[]>?           Signatures          { get; set; }
    public   bool                    UseArchiveCa        { get; set; }
    public   SignedDocumentStatus    SignedDocumentStatus { get; set; }
    public   string?                 DocumentType        { get; set; }
    public   ContainerSaveType       SaveType            { get; set; }
    public   string?                 StructureName       { get; set; }
    public   DateTime                ModifiedDate        { get; set; }
    public   DateTime                ISCreateDate        { get; set; }
    public   DateTime                CreateDate          { get; set; }
    public   DateTime                SignatureUpdateDate { get; set; }
    public   DateTime?               ArchiveUntilDate    { get; set; }
    public   bool                    IsAvailable         { get; set; }
    public   Dictionary<string, string> Metadata            { get; set; }
}
