/*
 * Reads queue message counts from the RabbitMQ management HTTP API across one or more endpoints.
 * Endpoint contexts, each an authenticated HttpClient with its base address and vhost, are built
 * from the current options at construction and rebuilt whenever the options manager reports a
 * change, with the old clients disposed first. GetQueueStatuses queries every context, skips
 * endpoints that fail, and merges the results by queue name, either summing the counts or keeping
 * the first report, depending on SumQueueStatus. EndpointContext owns its HttpClient.
 */
using Archive.Configuration.Options;
using Archive.Services.QueueWorker.Logging;
using Archive.Services.QueueWorker.Models;
using NortaVio.Archive.Configuration.Management;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace Archive.Services.QueueWorker;

public class RabbitQueueStatusService : IQueueStatusService
{
    #region Private members

    private readonly IOptionsManager<RabbitMqOptionsLegacy> _optionsManager;

    /// <summary>
    /// Replaced by the change callback; GetQueueStatuses reads SumQueueStatus from whichever
    /// instance is current at the time.
    /// </summary>
    private RabbitMqOptionsLegacy _options;

    private readonly IRabbitQueueStatusServiceLogger _logger;

    /// <summary>
    /// Swapped as a whole on each options change rather than edited in place.
    /// </summary>
    private List<EndpointContext> _endpointContexts;

    /// <summary>
    /// Case-insensitive matching lets JSON fields from the API bind even when their casing differs
    /// from the JsonPropertyName attributes.
    /// </summary>
    private static JsonSerializerOptions CaseInsensitiveJsonSerializerOptions => new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true
    };

    #endregion Private members

    #region Constructor

    public RabbitQueueStatusService(
        IOptionsManager<RabbitMqOptionsLegacy> optionsManager, IRabbitQueueStatusServiceLogger logger)
    {
        _optionsManager = optionsManager;
        _options = _optionsManager.Get();
        _logger = logger;

        // Building the contexts here means an invalid address or an unreadable certificate makes
        // construction throw.
        _endpointContexts = UpdateEndpointContexts(_options);

        // On a change, the stored options are replaced first, then the old contexts are disposed,
        // which disposes their HttpClients too, and only then are new ones built.
        _optionsManager.RegisterCallback(x =>
        {
            _options = x;
            foreach (var ctx in _endpointContexts)
            {
                ctx.Dispose();
            }
            _endpointContexts = UpdateEndpointContexts(_options);
        });
    }

    #endregion Constructor

    #region Public and private methods

    public List<EndpointContext> UpdateEndpointContexts(RabbitMqOptionsLegacy options)
    {
        using var _ = _logger.BeginFunctionScope(nameof(UpdateEndpointContexts));
        _logger.DebugFunctionBegin(nameof(UpdateEndpointContexts));
        var sw = System.Diagnostics.Stopwatch.StartNew();

        List<EndpointContext> contexts;

        // Handle legacy options
        if (options.Endpoints == null 
            || options.Endpoints.Count == 0)
        {
            // With no Endpoints list, a single context is built from the top-level ApiAddress, TLS
            // and vhost settings.
            contexts = new List<EndpointContext>(1);
            HttpMessageHandler handler;

            if (options.SslEnabled)
            {
                X509Certificate2 cert;
                try
                {
                    // The certificate file is opened with its passphrase and attached as the
                    // client certificate for the TLS handshake; a load failure is logged and
                    // rethrown, which aborts the whole update.
                    cert = new X509Certificate2(options.SslCertPath, options.SslCertPassphrase);
                }
                catch (Exception ex)
                {
                    _logger.ErrorGeneric(ex, 
                        $"Unable to load user TLS-keys when setting up TLS to connect to RabbitMQ management API.");
                    throw;
                }
                

                handler = new SocketsHttpHandler
                {
                    SslOptions = new SslClientAuthenticationOptions
                    {
                        ClientCertificates = [cert]
                    }
                };
            }
            else
            {
                handler = new SocketsHttpHandler();
            }

            var client = new HttpClient(handler);

            // Basic authentication: the header value is the Base64 of the ASCII bytes of
            // "username:password", sent with every request from this client.
            var basicAuth = $"{options.Username}:{options.Password}";
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                "Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(basicAuth)));

            // ApiAddress must be an absolute URL because GetQueueStatuses resolves the queue path
            // against it; otherwise the error is logged and thrown.
            if (!Uri.TryCreate(options.ApiAddress, UriKind.Absolute, out var uri))
            {
                var ex = new InvalidOperationException(
                    $"Parameter {nameof(options.ApiAddress)} must be a valid URL. " +
                    $"Current value \"{options.ApiAddress}\" is invalid.");
                
                _logger.ErrorGeneric(ex, $"Parameter {nameof(options.ApiAddress)} must be a valid URL. " +
                                         $"Current value \"{options.ApiAddress}\" is invalid.");
                throw ex;
            }

            var context = new EndpointContext
            {
                Client = client,
                ApiAddress = uri,
                Vhost = options.VirtualHost
            };

            contexts.Add(context);
        }
        else
        {
            // Each configured endpoint gets its own handler, client and address; an exception
            // inside the projection escapes through ToList, so one bad endpoint fails the whole
            // update.
            contexts = options.Endpoints
                .Select(x =>
                {
                    HttpMessageHandler handler;

                    if (x.SslEnabled)
                    {
                        X509Certificate2 cert;
                        try
                        {
                            // Per-endpoint certificate settings; a failure is handled as in the
                            // single-endpoint branch.
                            cert = new X509Certificate2(x.SslCertPath, x.SslCertPassphrase);
                        }
                        catch (Exception ex)
                        {
                            _logger.ErrorGeneric(ex,
                                $"Unable to load user TLS-keys when setting up TLS to connect to RabbitMQ management API.");
                            throw;
                        }

                        handler = new SocketsHttpHandler
                        {
                            SslOptions = new SslClientAuthenticationOptions
                            {
                                ClientCertificates = [cert]
                            }
                        };
                    }
                    else
                    {
                        handler = new SocketsHttpHandler();
                    }

                    var client = new HttpClient(handler);

                    var basicAuth = $"{options.Username}:{options.Password}";
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                        "Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(basicAuth)));

                    if (!Uri.TryCreate(x.ApiAddress, UriKind.Absolute, out var uri))
                    {
                        var ex = new InvalidOperationException(
                            $"Parameter {nameof(options.ApiAddress)} must be a valid URL. " +
                            $"Current value \"{x.ApiAddress}\" is invalid.");

                        _logger.ErrorGeneric(ex, $"Parameter {nameof(options.ApiAddress)} must be a valid URL. " +
                                                 $"Current value \"{x.ApiAddress}\" is invalid.");
                        throw ex;
                    }

                    return new EndpointContext
                    {
                        Client = client,
                        ApiAddress = uri,
                        Vhost = options.VirtualHost
                    };
                })
                .ToList();
        }

        _logger.DebugFunctionEnd(nameof(UpdateEndpointContexts), sw.ElapsedMilliseconds);
        return contexts;
    }

    /// <summary>
    /// Gets the all queues statuses.
    /// </summary>
    /// <returns></returns>
    public async Task<List<RawQueueStatus>> GetQueueStatuses()
    {
        using var _ = _logger.BeginFunctionScope(nameof(GetQueueStatuses));
        _logger.DebugFunctionBegin(nameof(GetQueueStatuses));
        var sw = System.Diagnostics.Stopwatch.StartNew();

        // The capacity is only a starting size; the list grows if the endpoints return more
        // queues.
        var queueStatuses = new List<RawQueueStatus>(3 * _endpointContexts.Count);

        foreach (var endpointContext in _endpointContexts)
        {
            // The path is built from the endpoint's vhost by MethodUrl. The relative path is
            // appended after the last slash of ApiAddress, so a base address without a trailing
            // slash loses its final segment.
            var url = new Uri(endpointContext.ApiAddress, endpointContext.MethodUrl);
            
            try
            {
                using var response = await endpointContext.Client.GetAsync(url);
                // A non-success status throws here and lands in the catch below, so that endpoint
                // adds nothing.
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                var statuses = JsonSerializer.Deserialize<List<RawQueueStatus>>(content, CaseInsensitiveJsonSerializerOptions);

                // A body that is JSON null deserializes to null; throwing sends it to the same
                // catch as other failures, so the remaining endpoints are still queried.
                if (statuses == null)
                {
                    throw new InvalidOperationException("Got null after deserialization.");
                }

                queueStatuses.AddRange(statuses);
            }
            catch
            {
                // ignored
            }
        }

        // An empty result is logged but still returned, so callers get an empty list rather than
        // an exception.
        if (queueStatuses.Count == 0)
        {
            _logger.ErrorGeneric($"Queue statuses not found.");
        }

        List<RawQueueStatus> calcInfo;

        // Example: endpoints A and B both report queue "jobs", A with 3 messages and B with 5;
        // summing gives 8.
        if (_options.SumQueueStatus)
        {
            calcInfo = queueStatuses
            .GroupBy(x => x.Name)
            .Select(x => new RawQueueStatus
            {
                Name = x.Key,
                Messages = x.Aggregate(0, (a, b) => a + b.Messages),
            })
            .ToList();
        }
        else
        {
            // Without summing, the first report in endpoint order is kept, which is 3 from A in
            // the example above.
            calcInfo = queueStatuses
            .GroupBy(x => x.Name)
            .Select(x => new RawQueueStatus
            {
                Name = x.Key,
                Messages = x.First().Messages,
            })
            .ToList();
        }

        _logger.DebugFunctionEnd(nameof(GetQueueStatuses), sw.ElapsedMilliseconds);
        return calcInfo;
    }

    #endregion Public and private methods
}

/// <summary>
/// Pairs a management API client with its base address and vhost; disposing the context disposes
/// the client.
/// </summary>
public class EndpointContext : IDisposable
{
    public required HttpClient Client { get; set; }
    
    public required Uri ApiAddress { get; set; }

    /// <summary>
    /// Inserted as is into MethodUrl; for vhost "prod" the path becomes api/queues/prod.
    /// </summary>
    public required string Vhost { get; set; }

    /// <summary>
    /// Builds the vhost path that GetQueueStatuses reads.
    /// </summary>
    public string MethodUrl => $"api/queues/{Vhost}";

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        // An HttpClient built over a handler disposes that handler by default, so the
        // SocketsHttpHandler is released along with it.
        Client.Dispose();
    }
}
