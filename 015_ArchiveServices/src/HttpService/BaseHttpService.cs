/*
 * Sends a model as UTF-8 JSON in a POST and turns the JSON reply into T. Any non-success status
 * throws instead, with the reply body as the message.
 */
namespace Archive.Services.HttpService;

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

public class BaseHttpService : IHttpService
{
    public async Task<T> Post<T, M>(Uri requestAddress, M model, Func<AuthenticationHeaderValue?>? getAuth = null)
    {
        using (var client = new HttpClient())
        {
            if (getAuth is not null)
            {
                // getAuth runs once per call, so each request gets a fresh header value.
                client.DefaultRequestHeaders.Authorization = getAuth();
            }

            var jsonToSend = JsonConvert.SerializeObject(model);
            var content = new ByteArrayContent(Encoding.UTF8.GetBytes(jsonToSend));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var response = await client.PostAsync(requestAddress, content);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }

            // For example, a 400 reply whose body is "bad id" throws ArgumentException("bad id").
            throw new ArgumentException(await response.Content.ReadAsStringAsync());
        }
    }
}
