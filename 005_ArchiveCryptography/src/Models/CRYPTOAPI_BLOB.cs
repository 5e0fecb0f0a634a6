namespace Archive.Cryptography.Models;

/// <summary>
/// CryptoAPI's generic blob (CRYPT_DATA_BLOB, CERT_NAME_BLOB, CRYPT_INTEGER_BLOB...): cbData bytes at
/// pbData.
/// </summary>
public struct CRYPTOAPI_BLOB
{
    public uint cbData;

    public nint pbData;
}
