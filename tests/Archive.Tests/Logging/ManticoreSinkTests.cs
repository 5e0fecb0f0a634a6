// Log records written through the Serilog Manticore sink (030) are read back over SQL from the Manticore stand-in (stubs/manticore).
using ManticoreSearch.Api;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Sinks.ManticoreSearch;

namespace Archive.Tests.Logging;

public class ManticoreSinkTests
{
    private const string ManticoreAddress = "http://127.0.0.1:9308";

    [Fact]
    public void LogEventsWrittenThroughSinkAreStoredInTable()
    {
        // A table name unique to this run keeps rows from other runs out of the selects below.
        var table = "test_logs_" + Guid.NewGuid().ToString("N");
        var containerId = Guid.NewGuid();
        // Disposing the logger at the end of the block flushes the sink, so the rows are written
        // before they are read back.
        using (var logger = new LoggerConfiguration().MinimumLevel.Verbose()
                   .WriteTo.ManticoreSearch(ManticoreAddress, indexName: table).CreateLogger())
        {
            logger.ForContext("containerId", containerId).Information("Saved {documentName}", "a.pdf");
            logger.Fatal(new InvalidOperationException("boom"), "Failed");
        }

        var api = new UtilsApi(new HttpClient(), new ManticoreSearch.Client.Configuration { BasePath = ManticoreAddress });
        // Runs a SQL select on the table and returns the data array of its single result set, at
        // most 10 rows.
        JArray Select(string where) =>
            (JArray)((JObject)api.Sql($"select * from {table} where {where} limit 10").GetList().Single())["data"];

        // Level 2 is Serilog's Information and level 5 its Fatal; containerId is matched inside
        // the stored properties.
        var info = Assert.Single(Select($"level = 2 and properties.containerId = '{containerId}'"));
        Assert.Equal("Saved {documentName}", (string)info["template"]);
        // The rendered message quotes string property values, while the template keeps the
        // placeholder.
        Assert.Equal("Saved \"a.pdf\"", (string)info["message"]);
        // time holds Unix seconds and must fall within the last minute.
        Assert.InRange((long)info["time"], DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds(), DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        // properties arrives as a JSON string, which is parsed to read documentName.
        Assert.Equal("a.pdf", (string)JObject.Parse((string)info["properties"])["documentName"]);

        var fatal = Assert.Single(Select("level = 5"));
        Assert.Contains("boom", (string)fatal["message"]);
    }
}
