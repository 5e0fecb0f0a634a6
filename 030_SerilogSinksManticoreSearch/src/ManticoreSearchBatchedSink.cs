/*
 * Writes each batch of log events into the configured Manticore table over its HTTP API: the table
 * (template, message, level, time, properties) is created on the first batch, then every batch goes
 * in as one /bulk request. Level is stored as the Microsoft.Extensions.Logging level number (the same
 * numbers as Serilog's levels), time in Unix seconds, properties as JSON.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Serilog.Events;
using Serilog.Formatting.Json;
using Serilog.Sinks.PeriodicBatching;

namespace Serilog.Sinks.ManticoreSearch;

public class ManticoreSearchBatchedSink : IBatchedLogEventSink, IDisposable
{
    private static readonly JsonValueFormatter s_valueFormatter = new(typeTagName: null);

    private readonly ManticoreSearchSinkConfiguration _configuration;
    private readonly HttpClient _httpClient = new();
    private readonly ILoggerFactory _loggerFactory;
    private readonly ManticoreSearchBatchedSinkLogger _logger;
    private bool _indexCreated;

    public ManticoreSearchBatchedSink(ManticoreSearchSinkConfiguration configuration)
    {
        _configuration = configuration;
        // The sink cannot log through the pipeline it belongs to, so its own messages go to the console.
        _loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
        _logger = new ManticoreSearchBatchedSinkLogger(_loggerFactory.CreateLogger<ManticoreSearchBatchedSinkLogger>());
        _logger.DebugCurrentConfiguration(configuration.ToString());
    }

    public async Task EmitBatchAsync(IEnumerable<LogEvent> batch)
    {
        try
        {
            if (!_indexCreated)
            {
                _logger.DebugCreateIndexApi();
                await PostAsync("sql", "text/plain",
                    $"create table if not exists {_configuration.IndexName}(template text, message text, level uint, time bigint, properties json)");
                _indexCreated = true;
            }

            _logger.DebugBulkInsertBegin();
            var body = new StringBuilder();
            foreach (var logEvent in batch)
            {
                var insert = new JsonObject { ["index"] = _configuration.IndexName, ["doc"] = ToDocument(logEvent) };
                if (_configuration.ClusterName is not null)
                    insert["cluster"] = _configuration.ClusterName;
                body.AppendLine(new JsonObject { ["insert"] = insert }.ToJsonString());
            }

            var reply = JsonNode.Parse(await PostAsync("bulk", "application/x-ndjson", body.ToString()));
            if (reply?["errors"]?.GetValue<bool>() == true)
                throw new InvalidOperationException("ManticoreSearch bulk insert failed: " + reply.ToJsonString());
            _logger.DebugBulkInsertEnd();
        }
        catch (Exception ex)
        {
            _logger.ErrorApiRequest(ex, ex.Message);
            // Thrown on, so the batching sink keeps the batch and retries it.
            throw;
        }
    }

    public Task OnEmptyBatchAsync() => Task.CompletedTask;

    public void Dispose()
    {
        _httpClient.Dispose();
        _loggerFactory.Dispose();
    }

    private static JsonObject ToDocument(LogEvent logEvent)
    {
        var properties = new StringWriter();
        s_valueFormatter.Format(new StructureValue(logEvent.Properties.Select(p => new LogEventProperty(p.Key, p.Value))), properties);
        return new JsonObject
        {
            ["template"] = logEvent.MessageTemplate.Text,
            ["message"] = logEvent.RenderMessage() + (logEvent.Exception is null ? "" : Environment.NewLine + logEvent.Exception),
            ["level"] = (int)logEvent.Level,
            ["time"] = logEvent.Timestamp.ToUnixTimeSeconds(),
            ["properties"] = JsonNode.Parse(properties.ToString())
        };
    }

    private async Task<string> PostAsync(string path, string contentType, string body)
    {
        using var response = await _httpClient.PostAsync(new Uri(_configuration.BasePath, path),
            new StringContent(body, Encoding.UTF8, contentType));
        var content = await response.Content.ReadAsStringAsync();
        response.EnsureSuccessStatusCode();
        return content;
    }
}
