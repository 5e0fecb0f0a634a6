/*
 * Reads a stream to its end into a byte array.
 */
namespace Archive.Helpers;

public static class StreamExtensions
{
    public static byte[] GetBytesFromStream(this Stream stream)
    {
        using var memoryStream = new MemoryStream();
        stream.CopyTo(memoryStream);

        return memoryStream.ToArray();
    }
}
