/*
 * Binds a dictionary from one form field holding JSON, looked up by the field name; the value is
 * always parsed as Dictionary<string, string>, whatever TKey and TValue are.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Archive.Web.Model.Models.DocumentModel;

/// <summary>
/// Binder for custom dictionary section.
/// </summary>
/// <typeparam name="TKey"></typeparam>
/// <typeparam name="TValue"></typeparam>
public class DictionaryBinder<TKey, TValue> : IModelBinder where TKey : notnull
{
    /// <inheritdoc/>
    public Task BindModelAsync(ModelBindingContext bindingContext)
    {
        ArgumentNullException.ThrowIfNull(bindingContext);

        // For a request without form content no result is set, so the property is left unbound.
        if (bindingContext.HttpContext.Request.HasFormContentType)
        {
            if (bindingContext.HttpContext.Request.Form.TryGetValue(bindingContext.FieldName, out var dictionaryAsString))
            {
                // Malformed JSON is reported as a model state error; the literal "null" yields a null
                // dictionary.
                try
                {
                    var dictionary = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(dictionaryAsString!);
                    bindingContext.Result = ModelBindingResult.Success(dictionary);
                }
                catch (System.Text.Json.JsonException ex)
                {
                    bindingContext.ModelState.TryAddModelError(bindingContext.ModelName, ex.Message);
                    bindingContext.Result = ModelBindingResult.Failed();
                }
            }
            else
            {
                // A missing field counts as success with null, so Metadata stays null and no model
                // error is added.
                bindingContext.Result = ModelBindingResult.Success(null);
            }
        }

        // All work here is synchronous, so a completed task is returned.
        return Task.CompletedTask;
    }
}
