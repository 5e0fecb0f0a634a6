/*
 * Holds the sink's settings, with defaults for a local ManticoreSearch endpoint, and renders them
 * as JSON for logging.
 */
using System.Text.Json;
using Serilog.Events;

namespace Serilog.Sinks.ManticoreSearch;

public class ManticoreSearchSinkConfiguration
{
    public int BatchSizeLimit { get; set; }
    public int QueueLimit { get; set; }
    public Uri BasePath { get; set; }
    public string IndexName { get; set; }
    public string ClusterName { get; set; }

    public ManticoreSearchSinkConfiguration()
    {
        BasePath = new Uri("http://127.0.0.1:9308");
        BatchSizeLimit = 50;
        QueueLimit = 100000;
        IndexName = "archive_logs";
        ClusterName = null;
    }

    /// <summary>
    /// Runs the parameterless constructor first, so only BasePath differs from the defaults.
    /// </summary>
    public ManticoreSearchSinkConfiguration(Uri basePath) : this()
    {
        BasePath = basePath;
    }

    public override string ToString()
    {
        // System.Text.Json writes each public property, with BasePath as its URI string.
        return JsonSerializer.Serialize(this);
    }
}
