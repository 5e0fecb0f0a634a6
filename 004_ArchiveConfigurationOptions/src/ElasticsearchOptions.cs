/*
 * Holds the connection and logging settings for the Elasticsearch log backend: service address,
 * log level, whether to also log to a file, and the file path. Validate performs no checks, so it
 * returns success for any combination of values.
 */
using NortaVio.Archive.Base;

namespace Archive.Configuration.Options;

public class ElasticsearchOptions
    : ValueObject, IOptionsWithName, IOptionsWithSection, IValidatableOptions
{
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return ServiceAddress;
        yield return LogLevel;
        yield return LogToFile;
        // A null log file path is compared as an empty string, so null and "" count as equal.
        yield return LogFile ?? string.Empty;
    }

    /// <summary>
    /// Gets the key associated with this configuration instance, if any.
    /// </summary>
    public static string Name => "ElasticSearch";

    public static string SectionName => "ElasticSearch";
    public string ServiceAddress { get; set; } = "http://localhost:9200";
    public string LogLevel { get; set; } = "Information";
    public bool LogToFile { get; set; } = false;
    public string? LogFile { get; set; }

    /// <summary>
    /// Gets the parameters validation result for further mapping to HTTP response in the API part
    /// </summary>
    /// <returns>Capsule with or without Error</returns>
    public Result<Unit, string> Validate()
    {
        return Result.Ok<Unit, string>(default(Unit));
    }
}
