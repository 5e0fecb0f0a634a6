/*
 * Turns an uploaded container file request into a new Container, reading the content file and any
 * signature files fully into byte arrays and filling defaults where the request leaves fields
 * blank.
 */
using Archive.BE.File;
using Archive.Helpers;
using Archive.Web.Model.Models.DocumentModel;

namespace Archive.Web.Model.Extensions;

public static class CreateContainerFileRequestExtensions
{
    /// <summary>
    /// Each call makes a fresh Guid and stamps CreateDate and ModifiedDate with local DateTime.Now;
    /// ISCreateDate and SignatureUpdateDate stay at DateTime.MinValue, and Hashes starts empty.
    /// </summary>
    public static Container ToDomainObject(this CreateContainerFileRequest request)
    {
        // A null Signs gives an empty list, a blank ContainerName falls back to the uploaded
        // file's name, and SaveType Unknown becomes Universal.
        return new Container()
        {
            Id = Guid.NewGuid(),
            Content = request.Content.OpenReadStream().GetBytesFromStream(),
            Signatures = request.Signs?.Select(x => x.OpenReadStream().GetBytesFromStream()).ToList() ?? [],
            Name = string.IsNullOrWhiteSpace(request.ContainerName) ? request.Content.FileName : request.ContainerName,
            StructureName = string.IsNullOrWhiteSpace(request.StructureName) ? null : request.StructureName,
            ModifiedDate = DateTime.Now,
            ISCreateDate = default,
            CreateDate = DateTime.Now,
            SignatureUpdateDate = default,
            ArchiveUntilDate = request.ArchiveDate,
            Hashes = [],
            DocumentType = request.Content.ContentType,
            Status = Enums.DocumentEnums.ContainerStatus.InArchive,
            SaveType = request.SaveType == Enums.DocumentEnums.ContainerSaveType.Unknown ? Enums.DocumentEnums.ContainerSaveType.Universal : request.SaveType,
            IsAvailable = true,
            UseArchiveCa = request.UseArchiveCa,
            Storage = new BE.Auth.StorageQuickLook { Id = request.StorageId },
            Metadata = request.Metadata ?? []
        };
    }
}
