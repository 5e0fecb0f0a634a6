/*
 * Holds the settings section for the viewer/uploader integration: an on/off switch, a byte limit
 * for files fetched from the external system, the archive database connection string and nested
 * licence settings. Validate skips every check while the switch is off. Otherwise it asks the
 * licence settings to validate themselves first, then checks the connection string and the size
 * limit, and returns the first error it finds.
 */
using System.Text.Json.Serialization;
using NortaVio.Archive.Base;

namespace Archive.Configuration.Options;

/// <summary>
/// It stores a set of fields that characterize the settings of the SP Storage service (for ARM "Viewer/Loader CA").
/// </summary>
public class ArchiveCaOptions
    : ValueObject, IOptionsWithSection, IValidatableOptions, IOptionsWithName
{
    /// <summary>
    /// Equality uses the switch, the size limit and the nested connection strings object, which is
    /// compared by its own components. The licence settings are left out, so two instances that
    /// differ only there compare equal.
    /// </summary>
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return UseArchiveCa;
        yield return MaxSmallFileSizeBytes;
        yield return ConnectionStrings;
    }

    /// <summary>
    /// Serves as the JSON key of the nested connection string and as the parameter name reported in
    /// Validate when that string is missing.
    /// </summary>
    public const string DatabaseCatalogue = "DatabaseCatalogue";

    /// <summary>
    /// Gets the key associated with this configuration instance, if any.
    /// </summary>
    public static string SectionName => "ArchiveCa";

    public static string Name => "ArchiveCa";

    /// <summary>
    /// Gets or sets whether the functions of this API Gateway for ARM SZ "Viewer/Loader CA" are used.
    /// </summary>
    [JsonPropertyName("UseArchiveCa")]
    public bool UseArchiveCa { get; set; } = false;

    private const long B = 1L;

    private const long KB = 1024L;

    /// <summary>
    /// 1024 * 1024 = 1,048,576 bytes, so the default limit of 10 * MB is 10,485,760 bytes.
    /// </summary>
    private const long MB = 1024 * KB;

    /// <summary>
    /// Gets or sets the maximum allowable file size to get from the external main system.
    /// </summary>
    public long MaxSmallFileSizeBytes { get; set; } = 10 * MB;

    /// <summary>
    /// Gets or sets the configuration parameters for the ways to connect to the storage data
    /// </summary>
    [JsonPropertyName("ConnectionStrings")]
    public ConnectionStringsOptions ConnectionStrings { get; set; } = new ConnectionStringsOptions();

    /// <summary>
    /// Gets or sets the configuration parameters to the license.
    /// </summary>
    [JsonPropertyName("LicenseConfiguration")]
    public LicenseConfigurationOptions LicenseConfiguration { get; set; } = new LicenseConfigurationOptions();

    /// <summary>
    /// A set of field settings that characterize connection strings.
    /// </summary>
    public class ConnectionStringsOptions : ValueObject
    {
        protected override IEnumerable<object> GetEqualityComponents()
        {
            // A null catalogue string is turned into an empty one, so null and "" compare equal.
            yield return DatabaseCatalogue ?? string.Empty;
        }

        /// <summary>
        /// Gets or sets the database string connection to the archive database.
        /// </summary>
        [JsonPropertyName("DatabaseCatalogue")]
        public string? DatabaseCatalogue { get; set; }
    }

    /// <summary>
    /// Gets the parameters validation result for further mapping to HTTP response in the API part
    /// </summary>
    /// <returns>Capsule with or without Error</returns>
    public Result<Unit, string> Validate()
    {
        // With the feature off, even an empty connection string or a negative size limit is
        // accepted.
        if (!UseArchiveCa)
        {
            return Result.Ok<Unit, string>(default(Unit));
        }
        // Validate License configuration and basic required sections
        var licenseValidateResult = LicenseConfiguration.Validate();
        // The licence error is passed back unchanged, so the caller sees the licence parameter's
        // name rather than one from this class.
        if (licenseValidateResult.IsErr)
        {
            return licenseValidateResult;
        }
        // Validate ConnectionStrings
        if (string.IsNullOrWhiteSpace(ConnectionStrings.DatabaseCatalogue))
        {
            // Null, empty and whitespace-only strings all fail here.
            return CommonErrors.InvalidParameterValueResult(DatabaseCatalogue, ConnectionStrings.DatabaseCatalogue,
                "parameter cannot be empty");
        }
        // Validate MaxSmallFileSizeBytes
        if (MaxSmallFileSizeBytes < 0)
        {
            // Zero passes this check; only negative limits are rejected.
            return CommonErrors.InvalidParameterValueResult(nameof(MaxSmallFileSizeBytes), MaxSmallFileSizeBytes,
                "parameter cannot be negative");
        }
        return Result.Ok<Unit, string>(default(Unit));
    }
}
