/*
 * Contract for posting a model as JSON and getting back a typed reply.
 */
namespace Archive.Services.HttpService;

using System;
using System.Net.Http.Headers;
using System.Threading.Tasks;

public interface IHttpService
{
    Task<T> Post<T, M>(Uri requestAddress, M model, Func<AuthenticationHeaderValue?>? getAuth = null);
}
