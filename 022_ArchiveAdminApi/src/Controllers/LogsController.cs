/*
 * Returns stored log messages that match query-string filters, to superusers only.
 */
using Archive.BL.LogStorage;
using Archive.Logger.Models;
using Archive.Web.Common.Base;
using Archive.Web.Model.BaseWebModels;
using Archive.Web.Model.Models.LogsModel;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Archive.AdminApi.Controllers
{
    [Route("api/logs")]
    [ApiController]
    public class LogsController : BaseApiController
    {
        private readonly ILogStorageBl _storageBl;

        public LogsController(ILogStorageBl storageBl, IHttpContextAccessor context) : base(context)
        {
            _storageBl = storageBl;
        }

        [HttpGet]
        public async Task<ActionResult<HandlerResult<List<LogMessage>>>> GetLogs([FromQuery] LogsRequest request)
        {
            // Non-superusers get the inherited failure result, and the log store is not queried.
            if (!RequireSuperuser(out var fail))
            {
                return fail;
            }

            // The request model converts itself into the filter object the log store expects; the
            // matching messages come back as a list inside the success wrapper.
            var logs = await _storageBl.Find(request.ToFilters());

            return Ok(HandlerResult<List<LogMessage>>.Success(logs));
        }
    }
}
