/*
 * Exposes the inherited dictionary endpoints under api/dictionary, adding nothing of its own.
 */
using Microsoft.AspNetCore.Mvc;
using Archive.Web.Common.Base;

namespace Archive.AdminApi.Controllers
{
    [ApiController]
    [Route("api/dictionary")]
    public class DictionaryController : BaseDictionaryController
    {

    }
}
