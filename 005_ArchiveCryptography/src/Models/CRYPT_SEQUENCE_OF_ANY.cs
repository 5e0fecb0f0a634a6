/*
 * Sequence of encoded values: count cValue and pointer rgValue to that many blobs.
 */
namespace Archive.Cryptography.Models;

public struct CRYPT_SEQUENCE_OF_ANY
{
    public uint cValue;

    public nint rgValue;
}
