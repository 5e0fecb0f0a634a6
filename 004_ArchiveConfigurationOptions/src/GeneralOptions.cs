/*
 * Holds the choice of logging backend and database provider, plus a flag that lets EF Core write
 * sensitive data to the log. Validate checks the two names against fixed lists, ignoring case and
 * surrounding spaces, and its error lists the accepted values. ToString renders the whole object
 * as JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using NortaVio.Archive.Base;

namespace Archive.Configuration.Options;

public class GeneralOptions
    : ValueObject, IOptionsWithSection, IValidatableOptions, IOptionsWithName
{
    /// <summary>
    /// Entries are lowercase because Validate lowercases the configured value before looking it up,
    /// so a mixed-case entry here would never match.
    /// </summary>
    private static readonly List<string> s_validLoggingServices =
        ["elasticsearch", "manticoresearch"];

    private static readonly List<string> s_validDatabaseProviders =
        ["postgresql", "oracle"];
 
    /// <summary>
    /// The sensitive-data logging flag is not part of equality.
    /// </summary>
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return LoggingService;
        yield return DatabaseProvider;
    }

    /// <summary>
    /// Gets the key associated with this configuration instance, if any.
    /// </summary>
    public static string SectionName => "General";

    public static string Name => "General";

    /// <summary>
    /// Gets or sets the server name to use logger.
    /// </summary>
    [JsonPropertyName("LoggingService")]
    public string LoggingService { get; set; } = "Elasticsearch";

    /// <summary>
    /// Gets or sets the database server name to use.
    /// </summary>
    [JsonPropertyName("DatabaseProvider")]
    public string DatabaseProvider { get; set; } = "PostgreSql";

    /// <summary>
    /// Gets or sets whether EF Core database connection may output sensitive data to the log.
    /// </summary>
    [JsonPropertyName("EnableSensitiveDataLogging")]
    public bool EnableSensitiveDataLogging { get; set; }

    /// <summary>
    /// Gets the parameters validation result for further mapping to HTTP response in the API part
    /// </summary>
    /// <returns>Capsule with or without Error</returns>
    public Result<Unit, string> Validate()
    {
        // Trimming and lowercasing first means both the default "Elasticsearch" and "
        // MANTICORESEARCH " reduce to an entry in the list.
        if (!s_validLoggingServices.Contains(LoggingService.Trim().ToLower()))
        {
            return CommonErrors.InvalidParameterValueResult(nameof(LoggingService), LoggingService,
                "invalid value. Available values: Elasticsearch, ManticoreSearch");
        }
        // "PostgreSql" becomes "postgresql" and matches. The logging service is checked first, so
        // when both values are wrong only its error is reported.
        if (!s_validDatabaseProviders.Contains(DatabaseProvider.Trim().ToLower()))
        {
            return CommonErrors.InvalidParameterValueResult(nameof(DatabaseProvider), DatabaseProvider,
                "invalid value. Available values: PostgreSql, Oracle");
        }
        return Result.Ok<Unit, string>(default(Unit));
    }

    /// <summary>
    /// Converts the value of the current General object to its equivalent JSON notation.
    /// </summary>
    /// <returns> JSON object. </returns>
    public override string ToString() =>
        JsonSerializer.Serialize(this);
}
