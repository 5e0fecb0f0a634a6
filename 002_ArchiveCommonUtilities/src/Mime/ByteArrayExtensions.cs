/*
 * Tests whether a byte array begins with a given prefix.
 */
namespace Archive.Common.Utilities.Mime;

public static class ByteArrayExtensions
{
    public static bool StartsWith(this byte[] current, byte[] other)
    {
        // A longer prefix cannot match; this keeps indexing in range.
        if (current.Length < other.Length)
        {
            return false;
        }

        for (var i = 0; i < other.Length; i++)
        {
            if (other[i] != current[i])
            {
                return false;
            }
        }

        return true;
    }
}
