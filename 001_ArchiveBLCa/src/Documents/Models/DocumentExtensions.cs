using Archive.DAL.DocumentStore.Entities;

namespace Archive.BL.Ca.Documents.Models;

/// <summary>
/// Extension methods for Document.
/// </summary>
public static class DocumentExtensions
{
    /// <summary>
    /// Converts the <see cref="DocumentInfoEntity"/> instance to a <see cref="DocumentInfo"/> instance.
    /// </summary>
    /// <param name="entity">Document info entity to convert.</param>
    /// <returns>Converted document.</returns>
    public static DocumentInfo ToDocumentInfo(this DocumentInfoEntity entity)
    {
        // Storage details such as format, handle, path and plugin are not copied, so callers only
        // get identity, times and size.
        return new DocumentInfo
        {
            Id = entity.Id,
            LastAccessTime = entity.LastAccessTime,
            UploadTime = entity.UploadTime,
            FileSize = entity.FileSize
        };
    }
}
