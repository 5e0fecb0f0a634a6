/*
 * Maps a container update request to a partial Container holding only the editable fields; Id,
 * content, status and the other dates keep their defaults, and Metadata is assigned as is, even
 * when null.
 */
using Archive.BE.File;
using Archive.Web.Model.Models.DocumentModel;

namespace Archive.Web.Model.Extensions;

public static class UpdateContainerRequestExtensions
{
    public static Container ToDomainObject(this UpdateContainerRequest request)
    {
        return new Container()
        {
            Name = request.Name,
            StructureName = request.StructureName,
            SignatureUpdateDate = request.SignatureUpdateDate,
            SaveType = request.SaveType,
            ArchiveUntilDate = request.ArchiveUntilDate,
            Metadata = request.Metadata,
        };
    }
}
