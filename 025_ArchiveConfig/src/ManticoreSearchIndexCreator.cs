/*
 * Creates a ManticoreSearch log table through its HTTP SQL endpoint. After the index name passes a
 * pattern check, one create-table-if-not-exists statement is sent, and the JSON reply's error
 * field decides the outcome. API, URI and HTTP exceptions become failures carrying their message.
 */
using Archive.Config.Models;
using ManticoreSearch.Api;
using ManticoreSearch.Client;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace Archive.Config;

internal static class ManticoreSearchIndexCreator
{
    public static Result CreateIndex(string indexName, string serviceAddress)
    {
        using var httpClient = new HttpClient();
        var config = new ManticoreSearch.Client.Configuration { BasePath = serviceAddress };
        var api = new UtilsApi(httpClient, config);
        // The pattern allows only letters, digits and underscores, not starting with a digit.
        // "logs_2" passes, while "2logs" or "my-index" fail before any request is sent.
        if (string.IsNullOrEmpty(indexName) || !Regex.IsMatch(indexName, "^[A-Za-z_][A-Za-z0-9_]*$"))
            return Result.Failure("Недопустимое имя индекса ManticoreSearch.");
        var query = "create table if not exists " + indexName + "(template text, message text, level uint, time bigint, properties json)";
        Newtonsoft.Json.Linq.JObject? result;
        try
        {
            result = api.Sql(query).GetList().SingleOrDefault() as Newtonsoft.Json.Linq.JObject;
        }
        catch (ApiException ex)
        {
            return Result.Failure(ex.Message);
        }
        catch (UriFormatException ex)
        {
            return Result.Failure(ex.Message);
        }
        catch (HttpRequestException ex)
        {
            return Result.Failure(ex.Message);
        }
        if (result is null)
            return Result.Failure("Ошибка при получении ответа ManticoreSearch.");
        // A reply without an error key counts as unreadable. A present but empty or whitespace
        // error means the statement succeeded, including when the table already existed.
        if (!result.TryGetValue("error", out var error))
            return Result.Failure("Ошибка чтения ответа ManticoreSearch.");
        var errorMessage = error.Value<string>();
        if (!string.IsNullOrWhiteSpace(errorMessage))
            return Result.Failure(errorMessage);
        return Result.Success();
    }
}
