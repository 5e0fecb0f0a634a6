/*
 * Identifies a file's MIME type from its leading bytes. The constructor fills a prefix table with
 * built-in entries, then adds hex-encoded prefixes from configured options; GetMimeTypeOrDefault
 * scans it and returns the type of the first prefix the header starts with, or null.
 */
using Archive.Configuration.Options;
using Microsoft.Extensions.Options;

namespace Archive.Common.Utilities.Mime;

public class LookupMimeTypeResolver : IMimeTypeResolver
{
    /// <summary>
    /// Byte-array keys compare by reference, so lookups go by scanning entries, not by key.
    /// </summary>
    private readonly Dictionary<byte[], string> _mimeTypes;

    public LookupMimeTypeResolver(IOptions<MimeTypesOptions> options)
    {
        _mimeTypes = GetDefaultMimeTypes();

        if (options.Value.Headers != null)
        {
            AppendMimeTypes(options.Value.Headers);
        }
    }

    /// <summary>
    /// A header shorter than a prefix never matches it; e.g. a one-byte header matches no built-in
    /// entry, since each is at least two bytes.
    /// </summary>
    public string? GetMimeTypeOrDefault(byte[] header)
    {
        foreach (var (mimeTypeHeader, mimeType) in _mimeTypes)
        {
            if (header.StartsWith(mimeTypeHeader))
            {
                return mimeType;
            }
        }

        return null;
    }

    private static Dictionary<byte[], string> GetDefaultMimeTypes()
    {
        var mimeTypes = new Dictionary<byte[], string>();
        
        mimeTypes.Add(new byte[] { 0x25, 0x50, 0x44, 0x46 }, "application/pdf");
        mimeTypes.Add(new byte[] { 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00, 0x06, 0x00 }, "application/vnd.openxmlformats-officedocument.wordprocessingml.document");
        mimeTypes.Add(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }, "application/msword");
        mimeTypes.Add(new byte[] { 0x42, 0x4D }, "image/bmp");
        mimeTypes.Add(new byte[] { 0xFF, 0xD8 }, "image/jpeg");
        mimeTypes.Add(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, "image/png");
        mimeTypes.Add(new byte[] { 0x49, 0x20, 0x49 }, "image/tiff");
        mimeTypes.Add(new byte[] { 0x49, 0x49, 0x2A, 0x00 }, "image/tiff");
        mimeTypes.Add(new byte[] { 0x4D, 0x4D, 0x00, 0x2A }, "image/tiff");

        return mimeTypes;
    }

    private void AppendMimeTypes(IDictionary<string, string> additionalMimeTypes)
    {
        foreach (var (mimeTypeHeader, mimeType) in additionalMimeTypes)
        {
            // Convert.FromHexString throws on an odd-length or non-hex key, failing construction.
            var header = Convert.FromHexString(mimeTypeHeader.Trim().ToUpper());
            // Types are trimmed and lowercased to match the defaults' form.
            var type = mimeType.Trim().ToLower();

            _mimeTypes.TryAdd(header, type);
        }
    }
}
