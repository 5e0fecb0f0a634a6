/*
 * Serves the shared search endpoints under api/search in the admin API, inheriting all behaviour
 * from the base controller.
 */
using Archive.BL.DocumentLogic;
using Archive.Web.Common.Base;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Archive.AdminApi.Controllers;

[ApiController]
[Route("api/search")]
public class SearchController : BaseSearchController<SearchController>
{
    /// <summary>
    /// Dependency injection supplies these dependencies, which are handed unchanged to the base
    /// controller.
    /// </summary>
    public SearchController(ILogger<SearchController> logger, IDocumentSearchBl searchBl,
        IHttpContextAccessor context) : base(logger, searchBl, context)
    {
    }
}
