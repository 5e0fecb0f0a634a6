// Stand-in for the ManticoreSearch .NET client: Configuration, ApiException, UtilsApi.Sql over HTTP POST /sql, SqlResponse.
using System.Net.Http;
using System.Text;
using ManticoreSearch.Client;
using ManticoreSearch.Model;
using Newtonsoft.Json.Linq;

namespace ManticoreSearch.Client
{
    public class Configuration
    {
        public string BasePath { get; set; } = "http://127.0.0.1:9308";
    }

    /// <summary>
    /// This stub's ApiException carries only a status code, message and content; the one generated
    /// for the ManticoreSearch .NET client also exposes the response headers.
    /// </summary>
    public class ApiException : Exception
    {
        public int ErrorCode { get; }

        public object ErrorContent { get; }

        public ApiException(int errorCode, string message, object errorContent = null) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }
    }
}

namespace ManticoreSearch.Model
{
    /// <summary>Reply of /sql: a list of result sets, or one object.</summary>
    public class SqlResponse(JToken actualInstance)
    {
        public JToken ActualInstance { get; } = actualInstance;

        public List<object> GetList() =>
            ActualInstance is JArray array
                ? array.Children().Cast<object>().ToList()
                : throw new InvalidCastException("The SQL response is not a list.");
    }
}

namespace ManticoreSearch.Api
{
    public class UtilsApi(HttpClient client, Configuration configuration)
    {
        public SqlResponse Sql(string body, bool? rawResponse = null)
        {
            var uri = new Uri(configuration.BasePath.TrimEnd('/') + "/sql" +
                              (rawResponse is null ? "" : "?raw_response=" + rawResponse.Value.ToString().ToLowerInvariant()));
            using var request = new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new StringContent(body, Encoding.UTF8, "text/plain")
            };
            using var response = client.Send(request);
            using var reader = new StreamReader(response.Content.ReadAsStream());
            var content = reader.ReadToEnd();
            if (!response.IsSuccessStatusCode)
                throw new ApiException((int)response.StatusCode, "Error calling Sql: " + content, content);
            return new SqlResponse(JToken.Parse(content));
        }
    }
}
