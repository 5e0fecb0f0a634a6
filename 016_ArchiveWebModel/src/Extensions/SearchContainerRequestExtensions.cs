/*
 * Converts container search and count requests into one ContainerSearch shape by copying all five
 * filter fields one for one.
 */
using Archive.BE.RequestModels;
using Archive.Web.Model.Models.DocumentModel;

namespace Archive.Web.Model.Extensions;

public static class SearchContainerRequestExtensions
{
    /// <summary>
    /// A page number of zero or below becomes 1, and a page size of zero or below becomes 10. For
    /// example, Page -3 with PageSize 0 gives page 1 of size 10, while Page 4 with PageSize 25
    /// passes through unchanged.
    /// </summary>
    public static ContainerSearch ToDomainObject(this SearchContainerRequest request)
    {
        return new ContainerSearch
        {
            Filters = new Filters()
            {
                IsArchived = request.Filters.IsArchived,
                Name = request.Filters.Name,
                SourceSystemId = request.Filters.SourceSystemId,
                Status = request.Filters.Status,
                StorageIds = request.Filters.StorageIds
            },
            PageNumber = request.Page <= 0 ? 1 : request.Page,
            PageSize = request.PageSize <= 0 ? 10 : request.PageSize
        };
    }
    
    /// <summary>
    /// A count request has no paging of its own, so page 1 and size 10 are fixed here.
    /// </summary>
    public static ContainerSearch ToDomainObject(this CountContainersRequest request)
    {
        return new ContainerSearch
        {
            Filters = new Filters()
            {
                IsArchived = request.Filters.IsArchived,
                Name = request.Filters.Name,
                SourceSystemId = request.Filters.SourceSystemId,
                Status = request.Filters.Status,
                StorageIds = request.Filters.StorageIds,
            },
            PageNumber = 1,
            PageSize = 10
        };
    }
}
