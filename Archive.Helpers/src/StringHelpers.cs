/*
 * String checks used by request validation.
 */
namespace Archive.Helpers;

public static class StringHelpers
{
    /// <summary>
    /// True for an absolute http or https URL.
    /// </summary>
    public static bool ValidateUrl(this string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
}
