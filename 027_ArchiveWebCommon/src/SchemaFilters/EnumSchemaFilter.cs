using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Any;

using Swashbuckle.AspNetCore.SwaggerGen;

namespace Archive.Web.Common.SchemaFilters;

/// <summary>
/// Фильтр отображения перечисления в документации API.
/// </summary>
public class EnumSchemaFilter : ISchemaFilter
{
    /// <summary>
    /// Метод применяющий изменения к документации OpenAPi по контексту.
    /// </summary>
    /// <param name="model">Модель.</param>
    /// <param name="context">Контекст примения изменений.</param>
    public void Apply(OpenApiSchema model, SchemaFilterContext context)
    {
        // Only enum types are rewritten; every other schema passes through unchanged.
        if (context.Type.IsEnum)
        {
            // Numeric values are replaced by member names, so the documented enum lists names;
            // with flag or aliased values, each name still appears once.
            model.Enum.Clear();
            Enum.GetNames(context.Type)
                .ToList()
                .ForEach(n => model.Enum.Add(new OpenApiString(n)));
        }
    }
}
