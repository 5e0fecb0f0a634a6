/*
 * Public key: its algorithm identifier and the key bits as a bit blob.
 */
namespace Archive.Cryptography.Models;

public struct CERT_PUBLIC_KEY_INFO
{
    public CRYPT_ALGORITHM_IDENTIFIER Algorithm;

    public CRYPT_BIT_BLOB PublicKey;
}
