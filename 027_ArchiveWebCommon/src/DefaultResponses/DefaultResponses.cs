using Archive.Web.Model.BaseWebModels;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace Archive.Web.Common.DefaultResponses;

/// <summary>
/// Класс стандартных ответов API.
/// </summary>
public static class DefaultResponses
{
    /// <summary>
    /// Стандартное сообщение об ошибке, при небалидном состоянии запроса к API.
    /// </summary>
    /// <param name="context">Контекст запроса.</param>
    public static IActionResult InvalidModelStateDefaultResponse(ActionContext context)
        => new BadRequestObjectResult(
            new HandlerResult<string>
            {
                Data = null,
                ErrorCode = "InvalidRequest",
                ErrorDescription = context.ModelState.Values
                                .SelectMany(x => x.Errors)
                                .Select(x => x.ErrorMessage)
                                .FirstOrDefault()
            });
}
