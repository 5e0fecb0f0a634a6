using Microsoft.AspNetCore.Builder;

namespace Archive.Web.Common.MiddleWares;

/// <summary>
/// Вспомогательный класс для подключения middleware.
/// </summary>
public static class ConfigurationMiddlewares
{
    /// <summary>
    /// Метод подключения middleware, отвечающего за перехват и логгирование исключений в приложении.
    /// </summary>
    /// <param name="builder">Билдер для конфигурации middleware.</param>
    public static IApplicationBuilder UseExceptionMiddleware(this IApplicationBuilder builder)
    {
        // Registration order matters: only middleware added after this call is covered by its
        // try/catch.
        return builder.UseMiddleware<ExceptionLogMiddleware>();
    }
}
