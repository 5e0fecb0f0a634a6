/*
 * File extension (with the leading dot) for a MIME type, from the MimeTypesMap table; an unknown
 * type gives ".bin".
 */
using HeyRed.Mime;

namespace Archive.Common.Utilities.Mime;

public static class MimeTypeExtensionMap
{
    public static string GetExtension(string mimeType) => "." + MimeTypesMap.GetExtension(mimeType);
}
