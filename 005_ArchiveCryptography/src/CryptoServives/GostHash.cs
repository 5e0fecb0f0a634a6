using Org.BouncyCastle.Crypto.Digests;

namespace Archive.Cryptography.CryptoServives;

/// <summary>
/// GOST R 34.11-2012 (Streebog), 256 bit.
/// </summary>
public static class GostHash
{
    public static byte[] Compute(byte[] data)
    {
        var digest = new Gost3411_2012_256Digest();
        digest.BlockUpdate(data, 0, data.Length);
        var hash = new byte[digest.GetDigestSize()];
        digest.DoFinal(hash, 0);
        return hash;
    }
}
