using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Sinks.ManticoreSearch;

/// <summary>Extends <see cref="LoggerSinkConfiguration"/> with methods to add sinks from this package.</summary>
public static class ManticoreSearchSinkExtensions
{
    /// <summary>
    /// The options object is passed to the sink as given, so any property the caller sets overrides
    /// the constructor defaults.
    /// </summary>
    public static LoggerConfiguration ManticoreSearch(
        this LoggerSinkConfiguration loggerSinkConfiguration, ManticoreSearchSinkConfiguration options)
    {
        return loggerSinkConfiguration.Sink(new ManticoreSearchSink(options));
    }

    /// <summary>
    /// Adds Logger Configuration to Serilog to output to ManticoreSearch
    /// </summary>
    /// <param name="loggerSinkConfiguration"></param>
    /// <param name="basePath">HTTP path to ManticoreSearch backend service API</param>
    /// <param name="batchSizeLimit">The maximum number of events to include in a single batch.</param>
    /// <param name="queueLimit">The maximum number of events stored in the queue.</param>
    /// <param name="indexName">Index name</param>
    /// <param name="clusterName">Cluster name</param>
    /// <returns></returns>
    public static LoggerConfiguration ManticoreSearch(
        this LoggerSinkConfiguration loggerSinkConfiguration,
        string basePath = "http://127.0.0.1:9308",
        int batchSizeLimit = 50,
        int queueLimit = 100000,
        string indexName = "archive_logs",
        string clusterName = null
    )
    {
        // new Uri throws UriFormatException for a relative or malformed basePath and
        // ArgumentNullException for null, so a bad address fails while logging is being configured
        // rather than on the first batch.
        return loggerSinkConfiguration.Sink(new ManticoreSearchSink(new ManticoreSearchSinkConfiguration
        {
            BasePath = new Uri(basePath),
            BatchSizeLimit = batchSizeLimit,
            QueueLimit = queueLimit,
            IndexName = indexName,
            ClusterName = clusterName
        }));
    }
}
