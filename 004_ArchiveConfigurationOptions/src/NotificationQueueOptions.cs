/*
 * Holds the delay, in milliseconds, for the notification queue, which defaults to one minute;
 * equality and validation use only that delay.
 */
using NortaVio.Archive.Base;

namespace Archive.Configuration.Options;

public class NotificationQueueOptions
    : ValueObject, IOptionsWithName, IOptionsWithSection, IValidatableOptions
{
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return DelayMs;
    }

    /// <summary>
    /// Gets the key associated with this configuration instance, if any.
    /// </summary>
    public const string SectionName = "NotificationQueue";
    public static string Name => SectionName;
    /// <summary>
    /// A const cannot itself implement the interface's static property, so this explicit
    /// implementation returns the constant; Name reuses the same value.
    /// </summary>
    static string IOptionsWithSection.SectionName => SectionName;
    private const long Millisecond = 1;

    private const long Second = 1000;

    private const long Minute = 60000;

    /// <summary>
    /// 1 * 60000 gives a default of 60,000 ms.
    /// </summary>
    public long DelayMs { get; set; } = 1 * Minute;

    /// <summary>
    /// Gets the parameters validation result for further mapping to HTTP response in the API part
    /// </summary>
    /// <returns>Capsule with or without Error</returns>
    public Result<Unit, string> Validate()
    {
        // Any value below 1 fails, so zero is rejected along with negatives.
        if (DelayMs < 1)
        {
            return CommonErrors.InvalidParameterValueResult(nameof(DelayMs), DelayMs,
                "parameter cannot be negative");
        }
        return Result.Ok<Unit, string>(default(Unit));
    }
}
