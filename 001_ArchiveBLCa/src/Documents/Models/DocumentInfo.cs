/*
 * Describes a stored document: its identifier, upload time, last access time and size, the last
 * three nullable.
 */
using System;

namespace Archive.BL.Ca.Documents.Models;

public partial class DocumentInfo
{
    public string Id { get; set; }
    public DateTime? UploadTime { get; set; }
    public DateTime? LastAccessTime { get; set; }
    public long? FileSize { get; set; }
}
