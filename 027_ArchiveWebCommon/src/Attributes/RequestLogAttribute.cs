/*
 * A Serilog action filter writes a Debug entry with the action arguments before the action runs,
 * and a completion entry just before the result executes. The event id is set in the constructor,
 * so every request handled by one instance logs the same id.
 */
using Archive.Enums.Logs;
using Archive.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Serilog;
using System.Text.Json;
using static Archive.Helpers.EnumExtensions;

namespace Archive.Web.Common.Attributes
{
	public class RequestLogAttribute : ActionFilterAttribute
	{
		private readonly ILogger _logger;
		private readonly EventType _eventType;
		private readonly Guid _eventId;

		public RequestLogAttribute(ILogger logger, EventType eventType)
		{
			_eventId = Guid.NewGuid();
			_logger = logger;
			_eventType = eventType;
		}

		public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
		{
			_logger.Debug("Event {@eventId}: Входящий запрос с типом {@eventType}. Параметры запроса: {@Request}.", _eventId, _eventType.GetDescription(), JsonSerializer.Serialize(context.ActionArguments.Values));
			// Calling next directly runs the action; base.OnActionExecutionAsync is not called
			// here.
			await next();

		}

		public override async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
		{
			// This is logged before base runs the result, so it precedes result execution.
			_logger.Debug("Event {@eventId}: Входящий запрос с типом {@eventType} успешно выполнен.", _eventId, _eventType.GetDescription());
			await base.OnResultExecutionAsync(context, next);
		}
	}
}
