/*
 * An MVC filter factory logs the start and end of each annotated action, with the caller's source
 * system and the action arguments. Because IsReusable is false, ASP.NET Core calls CreateInstance
 * for each request. Each call builds a new LoggingFilter with its own Guid, so the begin,
 * arguments and end entries of one request share an id. OnActionExecuting writes the begin line
 * and the JSON-serialized arguments. OnResultExecuted writes the end line after the result has
 * run.
 */
using Archive.Enums.Logs;
using Archive.Helpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Json;
using static Archive.Helpers.EnumExtensions;

namespace Archive.Web.Common.Attributes;

[AttributeUsage(AttributeTargets.Method)]
public class LoggingFilterFactoryAttribute : Attribute, IFilterFactory
{
	/// <summary>
	/// Returning false makes the framework build a fresh filter, and so a fresh event id, every
	/// time instead of caching one.
	/// </summary>
	public bool IsReusable => false;

	public EventType EventType { get; }

	public LoggingFilterFactoryAttribute(EventType eventType) => EventType = eventType;

	public IFilterMetadata CreateInstance(IServiceProvider serviceProvider)
	{
		return new LoggingFilter(serviceProvider.GetService<ILogger<LoggingFilterFactoryAttribute>>(), EventType);
	}

	private class LoggingFilter : ActionFilterAttribute
	{
		private const string TemplateRequestInfo = "Событие {id}. {eventType}. {requestState}. Пользователь {userName} (идентификатор: {userId}).";
		private const string TemplateArgumentsInfo = "Событие {id}. Параметры запроса: {@arguments}";

		private const string RequestStateBegin = "Начало обработки запроса";
		private const string RequestStateEnd = "Обработка запроса завершена";

		private readonly ILogger<LoggingFilterFactoryAttribute> _logger;

		public EventType EventType { get; }

		public Guid Id { get; }

		public LoggingFilter(ILogger<LoggingFilterFactoryAttribute> logger, EventType eventType)
		{
			Id = Guid.NewGuid();
			EventType = eventType;
			_logger = logger;
		}

		public override void OnActionExecuting(ActionExecutingContext context)
		{
			var principal = GetCurrentUser(context);

			var args = context.ActionArguments.Values;
			// When the user is not an ArchivePrincipal or has no SourceSystem, the fixed superuser
			// label and id 0 are logged.
			_logger.LogInformation(TemplateRequestInfo, Id.ToString(), EventType.GetDescription(), RequestStateBegin, principal?.SourceSystem?.Name ?? "Суперпользователь", principal?.SourceSystem?.Id ?? 0);
			// Only argument values are serialized, not parameter names, so the output is a JSON
			// array in parameter order.
			_logger.LogInformation(TemplateArgumentsInfo, Id.ToString(), JsonSerializer.Serialize(args));

			base.OnActionExecuting(context);
		}

		public override void OnResultExecuted(ResultExecutedContext context)
		{
			var principal = GetCurrentUser(context);
			// This runs after the result executes, so the end entry comes after the response body
			// is produced.
			_logger.LogInformation(TemplateRequestInfo, Id.ToString(), EventType.GetDescription(), RequestStateEnd, principal?.SourceSystem?.Name ?? "Суперпользователь", principal?.SourceSystem?.Id ?? 0);

			base.OnResultExecuted(context);
		}

		private static BE.Auth.ArchivePrincipal GetCurrentUser(FilterContext context)
		{
			// The `as` cast yields null for any other principal type, which the callers handle
			// with null-conditional access.
			return context.HttpContext.User as BE.Auth.ArchivePrincipal;
		}
	}
}
