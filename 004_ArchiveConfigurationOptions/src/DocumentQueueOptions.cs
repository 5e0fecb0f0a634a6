/*
 * Holds the delay, in milliseconds, for the document processing queue, which defaults to 30
 * minutes; equality and validation both look only at that delay.
 */
using NortaVio.Archive.Base;

namespace Archive.Configuration.Options;

public class DocumentQueueOptions
    : ValueObject, IOptionsWithName, IOptionsWithSection, IValidatableOptions
{
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return DelayMs;
    }

    /// <summary>
    /// Gets the key associated with this configuration instance, if any.
    /// </summary>
    public static string SectionName => "DocumentQueue";

    public static string Name => "DocumentQueue";

    private const long Millisecond = 1;

    private const long Second = 1000;

    private const long Minute = 60000;

    /// <summary>
    /// 30 * 60000 gives a default of 1,800,000 ms.
    /// </summary>
    public long DelayMs { get; set; } = 30 * Minute;

    /// <summary>
    /// Gets the parameters validation result for further mapping to HTTP response in the API part
    /// </summary>
    /// <returns>Capsule with or without Error</returns>
    public Result<Unit, string> Validate()
    {
        // Any value below 1 returns an error, so zero is rejected along with negatives.
        if (DelayMs < 1)
        {
            return CommonErrors.InvalidParameterValueResult(nameof(DelayMs), DelayMs,
                "parameter cannot be negative");
        }
        return Result.Ok<Unit, string>(default(Unit));
    }
}
