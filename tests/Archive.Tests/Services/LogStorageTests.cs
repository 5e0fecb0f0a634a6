using System.Net.Http.Json;
using Archive.Logger.Models;
using Archive.Services.LogStorageService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Events;
using Serilog.Parsing;
using Serilog.Sinks.ManticoreSearch;

namespace Archive.Tests.Services;

// Log search (api/logs) through AddLogStorage against the Manticore and Elasticsearch stand-ins (stubs/manticore, stubs/elasticsearch).
public class LogStorageTests
{
    private static ILogStorageService Storage(string service, string table = null)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["General:LoggingService"] = service,
            ["ManticoreSearch:IndexName"] = table,
            ["ManticoreSearch:ServiceAddress"] = "http://127.0.0.1:9308",
            ["ElasticSearch:ServiceAddress"] = "http://127.0.0.1:9200",
        }).Build();
        return new ServiceCollection().AddLogging().AddLogStorage(config).BuildServiceProvider()
            .CreateScope().ServiceProvider.GetRequiredService<ILogStorageService>();
    }

    private static LogFilters Filters(string index = null) => new()
    {
        LogIndex = index, LogLevel = "Warning", DateFrom = DateTime.Now.AddHours(-1), DateTo = DateTime.Now.AddMinutes(1), Amount = 10
    };

    [Fact]
    public async Task Manticore_finds_records_written_by_the_sink_by_level_and_date()
    {
        var table = "test_logs_" + Guid.NewGuid().ToString("N");
        using (var logger = new LoggerConfiguration().MinimumLevel.Verbose()
                   .WriteTo.ManticoreSearch("http://127.0.0.1:9308", indexName: table).CreateLogger())
        {
            logger.Information("Info {n}", 1);
            logger.Warning("Warn {n}", 2);
            logger.Write(new LogEvent(DateTimeOffset.Now.AddDays(-2), LogEventLevel.Warning, null,
                new MessageTemplateParser().Parse("Old warn"), []));
        }

        var found = await Storage("manticoresearch", table).Find(Filters());

        var message = Assert.Single(found);
        Assert.Equal("Warn 2", message.Message);
        Assert.Equal(Microsoft.Extensions.Logging.LogLevel.Warning, message.Level);
    }

    [Fact]
    public async Task Elasticsearch_finds_records_by_level_and_date()
    {
        var index = "archive.test-" + Guid.NewGuid().ToString("N");
        using var http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:9200/") };
        foreach (var (time, level, message) in new[] { (DateTime.UtcNow, "Information", "info"), (DateTime.UtcNow, "Warning", "warn"), (DateTime.UtcNow.AddDays(-2), "Warning", "old") })
        {
            (await http.PostAsJsonAsync($"{index}/_doc", new Dictionary<string, object>
            {
                ["@timestamp"] = time, ["level"] = level, ["messageTemplate"] = message, ["message"] = message, ["fields"] = new { containerId = "c1" }
            })).EnsureSuccessStatusCode();
        }

        var found = await Storage("elasticsearch").Find(Filters(index));

        Assert.Equal("warn", Assert.Single(found).Message);
    }
}
