/*
 * Metadata that IDocumentManager returns after a write or a lookup by id; unlike the add request
 * it carries no content and splits the hash into a value and an algorithm.
 */
using Archive.Enums;

namespace Archive.BL.Ca.Documents.Models;
#pragma warning disable CS1591

public partial class DocumentInfo
{
    public string Name { get; set; }
    public string Type { get; set; }
    public long? Size { get; set; }
    public DateTimeOffset? CreateDate { get; set; }
    public DateTimeOffset? CloudStorageDate { get; set; }
    public DateTimeOffset? ModifyDate { get; set; }
    public string Extension { get; set; }
    public string HashValue { get; set; }
    /// <summary>
    /// Names the algorithm that produced HashValue.
    /// </summary>
    public string HashAlgorithm { get; set; }
    public string Description { get; set; }
    public ContainerType? ContainerType { get; set; }
    public string Status { get; set; }
    public DateTimeOffset? ModificationDate { get; set; }
}
#pragma warning restore CS1591
