/*
 * Holds licence details: serial, organization name, how many months ahead to warn and how many
 * days apart warnings are, with both numbers defaulting to 1. Serial and organization may be left
 * unset, but if given they must contain non-whitespace text. The warning numbers must not be
 * negative. Validate stops at the first failing value, and ToString renders the settings as JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using NortaVio.Archive.Base;

namespace Archive.Configuration.Options;

public class LicenseConfigurationOptions
    : ValueObject, IOptionsWithSection, IValidatableOptions, IOptionsWithName
{
    public const int DefaultWarnBeforeMonths = 1;

    public const int DefaultWarningIntervalDays = 1;

    /// <summary>
    /// A null serial or organization is treated as empty, so an unset value and an empty string
    /// compare equal.
    /// </summary>
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return Serial ?? string.Empty;
        yield return Organization ?? string.Empty;
        yield return WarnBeforeMonths;
        yield return WarningIntervalDays;
    }

    /// <summary>
    /// Gets the key associated with this configuration instance, if any.
    /// </summary>
    public static string SectionName => "LicenseConfiguration";

    public static string Name => "LicenseConfiguration";

    /// <summary>
    /// Gets or sets the license serial.
    /// </summary>
    [JsonPropertyName("Serial")]
    public string? Serial { get; set; }

    /// <summary>
    /// Gets or sets the license organization name.
    /// </summary>
    [JsonPropertyName("Organization")]
    public string? Organization { get; set; }

    /// <summary>
    /// Gets or sets the WarnBeforeMonths configuration value.
    /// </summary>
    [JsonPropertyName("WarnBeforeMonths")]
    public int WarnBeforeMonths { get; set; } = DefaultWarnBeforeMonths;

    /// <summary>
    /// Gets or sets the WarningIntervalDays configuration value.
    /// </summary>
    [JsonPropertyName("WarningIntervalDays")]
    public int WarningIntervalDays { get; set; } = DefaultWarningIntervalDays;

    /// <summary>
    /// Gets the parameters validation result for further mapping to HTTP response in the API part
    /// </summary>
    /// <returns>Capsule with or without Error</returns>
    public Result<Unit, string> Validate()
    {
        // Null means not configured and passes, while "" or "   " fails because trimming leaves
        // nothing.
        if (Serial is not null && Serial.Trim() == string.Empty)
        {
            return CommonErrors.InvalidParameterValueResult(nameof(Serial), Serial,
                "parameter cannot be empty");
        }
        // Follows the same rule as Serial: null passes and whitespace-only fails.
        if (Organization is not null && Organization.Trim() == string.Empty)
        {
            return CommonErrors.InvalidParameterValueResult(nameof(Organization), Organization,
                "parameter cannot be empty");
        }
        // Zero is allowed; only values below 0 are rejected.
        if (WarnBeforeMonths < 0)
        {
            return CommonErrors.InvalidParameterValueResult(nameof(WarnBeforeMonths), WarnBeforeMonths,
                "parameter cannot be negative");
        }
        // Zero is allowed here too.
        if (WarningIntervalDays < 0)
        {
            return CommonErrors.InvalidParameterValueResult(nameof(WarningIntervalDays), WarningIntervalDays,
                "parameter cannot be negative");
        }
        return Result.Ok<Unit, string>(default(Unit));
    }

    /// <summary>
    /// Converts the value of the current LicenseConfigurationOptions object to its equivalent JSON notation.
    /// </summary>
    /// <returns> JSON object. </returns>
    public override string ToString() =>
        JsonSerializer.Serialize(this);
}
