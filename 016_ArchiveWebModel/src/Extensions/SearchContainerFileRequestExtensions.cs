/*
 * Builds a Container that holds only the uploaded file's bytes, read fully from its stream, for
 * use as a search input.
 */
using Archive.BE.File;
using Archive.Helpers;
using Archive.Web.Model.Models.DocumentModel;

namespace Archive.Web.Model.Extensions;

public static class SearchContainerFileRequestExtensions
{
    public static Container ToDomainObject(this SearchContainerFileRequest request)
    {
        return new Container()
        {
            Content = request.Content.OpenReadStream().GetBytesFromStream()
        };
    }
}
