/*
 * Equality and validation of the MIME options: each header is a hex string of the file signature
 * and each value a MIME type, as LookupMimeTypeResolver reads them.
 */
using NortaVio.Archive.Base;

namespace Archive.Configuration.Options;

public partial class MimeTypesOptions
{
    /// <summary>
    /// Entries are compared in key order, so the order of the section does not matter.
    /// </summary>
    protected override IEnumerable<object> GetEqualityComponents()
    {
        if (Headers == null)
            yield break;

        foreach (var (header, mimeType) in Headers.OrderBy(x => x.Key, StringComparer.Ordinal))
        {
            yield return header;
            yield return mimeType ?? string.Empty;
        }
    }

    /// <summary>
    /// A header must be a non-empty hex string of even length and a type must not be blank.
    /// </summary>
    public Result<Unit, string> Validate()
    {
        foreach (var (header, mimeType) in Headers ?? new Dictionary<string, string>())
        {
            var hex = header.Trim();
            if (hex.Length == 0 || hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
            {
                return CommonErrors.InvalidParameterValueResult(nameof(Headers), header,
                    "header must be a hex string of even length");
            }
            if (string.IsNullOrWhiteSpace(mimeType))
            {
                return CommonErrors.InvalidParameterValueResult(nameof(Headers), mimeType,
                    "MIME type cannot be empty");
            }
        }
        return Result.Ok<Unit, string>(default(Unit));
    }
}
