/*
 * Builds a Container for a document known only by its hash, so Content is empty and the single
 * entry in Hashes comes from the request's hex string.
 */
using Archive.BE.File;
using Archive.Helpers;
using Archive.Web.Model.Models.DocumentModel;

namespace Archive.Web.Model.Extensions;

public static class CreateContainerFromHashRequestExtensions
{
    /// <summary>
    /// Convert.FromHexString turns "0A1B" into the bytes 0x0A, 0x1B and throws FormatException on
    /// odd length or non-hex characters. A blank ContainerName gives a fixed placeholder name,
    /// DocumentType is always "text/plain", UseArchiveCa is always false, and SaveType Unknown
    /// becomes Universal.
    /// </summary>
    public static Container ToDomainObject(this CreateDocumentFromHashRequest request)
    {
        return new Container()
        {
            Id = Guid.NewGuid(),
            Content = [],
            Signatures = request.Signs.Select(x => x.OpenReadStream().GetBytesFromStream()).ToList(),
            Name = string.IsNullOrWhiteSpace(request.ContainerName) ? "Контейнер без имени" : request.ContainerName,
            StructureName = string.IsNullOrWhiteSpace(request.StructureName) ? null : request.StructureName,
            ModifiedDate = DateTime.Now,
            ISCreateDate = default,
            CreateDate = DateTime.Now,
            SignatureUpdateDate = default,
            ArchiveUntilDate = request.ArchiveDate,
            Hashes = new List<byte[]> { Convert.FromHexString(request.DocumentHash) },
            DocumentType = "text/plain",
            Status = Enums.DocumentEnums.ContainerStatus.InArchive,
            SaveType = request.SaveType == Enums.DocumentEnums.ContainerSaveType.Unknown ? Enums.DocumentEnums.ContainerSaveType.Universal : request.SaveType,
            IsAvailable = true,
            UseArchiveCa = false,
            Storage = new BE.Auth.StorageQuickLook { Id = request.StorageId },
            Metadata = request.Metadata ?? []
        };
    }
}
