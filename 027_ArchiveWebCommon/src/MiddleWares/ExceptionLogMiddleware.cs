/*
 * Middleware that wraps the rest of the request pipeline and turns any exception thrown further
 * down into a uniform 500 response. On a failure it logs the exception with a new random error id
 * and the caller's source-system id. It then discards whatever response was prepared and writes a
 * camel-cased JSON HandlerResult failure body.
 */
using Microsoft.AspNetCore.Http;

namespace Archive.Web.Common.MiddleWares;

using Archive.BE.Auth;
using Archive.Web.Model.BaseWebModels;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;

/// <summary>
/// Класс middleware, отвечающего за перехват и логгирование исключений в приложении.
/// </summary>
public class ExceptionLogMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IWebHostEnvironment _env;
    private readonly ILogger<ExceptionLogMiddleware> _logger;
    private readonly IHttpContextAccessor _accessor;
    /// <summary>
    /// Only next is checked for null; the other dependencies are stored as given.
    /// </summary>
    public ExceptionLogMiddleware(RequestDelegate next, ILogger<ExceptionLogMiddleware> logger, IWebHostEnvironment env, IHttpContextAccessor accessor)
    {
        _next = next ?? throw new ArgumentNullException(nameof(next));
        _env = env;
        _accessor = accessor;
        _logger = logger;
    }

    /// <summary>
    /// Метод перехватывающий процессы в приложении во время обращения к API
    /// </summary>
    /// <param name="context">Контекст обращения к API.</param>
    public async Task Invoke(HttpContext context)
    {
        try
        {
            await _next(context);
        }
        catch (Exception e)
        {
            // The principal is read through the accessor; if it is not an ArchivePrincipal, or has
            // no SourceSystem, id 0 is logged.
            var user = _accessor.HttpContext.User as ArchivePrincipal;
            // The error id appears only in the log entry, not in the body sent to the client.
            var errorId = Guid.NewGuid();
            _logger.LogError(e, "Идентификатор информационной систмы: {@UserId}, Идентификатор ошибки: {@ErrorId}.", user?.SourceSystem?.Id ?? 0, errorId);
            // Clear drops headers and body already set downstream; ASP.NET Core throws here if the
            // response has already started.
            context.Response.Clear();
            // The exception itself goes only to the log; the client gets a fixed description.
            HandlerResult<object> result = HandlerResult<string>.Failure(errorCode: "UnknownError", errorDescription: "Внутренняя ошибка сервера.");
            context.Response.StatusCode = 500;
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DictionaryKeyPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.Cyrillic)
            };
            await context.Response.WriteAsync(JsonSerializer.Serialize(result, options));

        }

    }

}
