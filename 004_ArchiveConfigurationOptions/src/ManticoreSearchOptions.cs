/*
 * Holds connection and logging settings for the Manticore Search log backend: service address,
 * optional cluster name, log level, optional file logging and the index that receives log entries,
 * which defaults to archive_logs. All six values take part in equality, and Validate accepts any
 * values.
 */
using System.Text.Json.Serialization;
using NortaVio.Archive.Base;

namespace Archive.Configuration.Options;

public class ManticoreSearchOptions
    : ValueObject, IOptionsWithName, IOptionsWithSection, IValidatableOptions
{
    /// <summary>
    /// The nullable LogFile and ClusterName are coalesced to empty strings, so null and "" count as
    /// equal. The non-nullable members are returned as they are.
    /// </summary>
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return ServiceAddress;
        yield return LogLevel;
        yield return LogToFile;
        yield return IndexName;
        yield return LogFile ?? string.Empty;
        yield return ClusterName ?? string.Empty;
    }

    /// <summary>
    /// Gets the key associated with this configuration instance, if any.
    /// </summary>
    public static string Name => "ManticoreSearch";

    /// <summary>
    /// Name and SectionName both resolve to the same key, "ManticoreSearch".
    /// </summary>
    public static string SectionName => "ManticoreSearch";
    /// <summary>
    /// Gets or sets the service URL.
    /// </summary>
    [JsonPropertyName("ServiceAddress")]
    public string ServiceAddress { get; set; } = "http://127.0.0.1:9308";

    /// <summary>
    /// Gets or sets the name of the cluster to be made available in searches.
    /// </summary>
    [JsonPropertyName("ClusterName")]
    public string? ClusterName { get; set; }

    /// <summary>
    /// Gets or sets the logging level that should apply to the indexer.
    /// </summary>
    [JsonPropertyName("LogLevel")]
    public string LogLevel { get; set; } = "Information";

    /// <summary>
    /// Gets or sets whether log entries are also written to a file.
    /// </summary>
    [JsonPropertyName("LogToFile")]
    public bool LogToFile { get; set; } = false;

    /// <summary>
    /// Gets or sets the fully qualified path and file name for the log file should LogToFile be enabled.
    /// </summary>
    [JsonPropertyName("LogFile")]
    public string? LogFile { get; set; }

    /// <summary>
    /// Gets or sets the name of the index to which to send log entries.
    /// </summary>
    [JsonPropertyName("IndexName")]
    public string IndexName { get; set; } = "archive_logs";

    /// <summary>
    /// Gets the parameters validation result for further mapping to HTTP response in the API part
    /// </summary>
    /// <returns>Capsule with or without Error</returns>
    public Result<Unit, string> Validate()
    {
        return Result.Ok<Unit, string>(default(Unit));
    }
}
