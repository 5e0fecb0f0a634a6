/*
 * Request model that IDocumentManager.WriteDocumentAsync takes, carrying the document's raw bytes
 * with its name, type, dates, hashes, task id and status; being partial, other declarations of the
 * class can add members.
 */
using Archive.Enums;

namespace Archive.BL.Ca.Documents.Models;
#pragma warning disable CS1591

public partial class DocumentAddRequest
{
    public string Name { get; set; }
    public string Type { get; set; }
    public long? Size { get; set; }
    /// <summary>
    /// The whole document content is held in memory as one array.
    /// </summary>
    public byte[] Content { get; set; }
    public string Description { get; set; }
    public DateTimeOffset? CreateDate { get; set; }
    public DateTimeOffset? CloudStorageDate { get; set; }
    public DateTimeOffset? ModifyDate { get; set; }
    public string Hash { get; set; }
    public string SignHash { get; set; }
    public Guid? TaskId { get; set; }
    public string Status { get; set; }
    public string DocumentId { get; set; }
    public ContainerType? ContainerType { get; set; }
}
#pragma warning restore CS1591
