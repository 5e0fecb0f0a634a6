/*
 * Holds MIME header mappings bound from the "Mime" configuration section, which is also the
 * options name.
 */
using NortaVio.Archive.Base;

namespace Archive.Configuration.Options;

public partial class MimeTypesOptions : ValueObject, IOptionsWithSection, IOptionsWithName, IValidatableOptions
{
    public static string Name => "Mime";

    /// <summary>
    /// Stays null until configuration binding fills it.
    /// </summary>
    public Dictionary<string, string> Headers { get; set; } = null!;
    public static string SectionName => "Mime";
}
