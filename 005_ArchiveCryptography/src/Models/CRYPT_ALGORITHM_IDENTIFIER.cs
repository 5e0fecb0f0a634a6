/*
 * Algorithm identifier: pointer to the object identifier string plus encoded parameter bytes.
 */
namespace Archive.Cryptography.Models;

public struct CRYPT_ALGORITHM_IDENTIFIER
{
    public nint pszObjId;

    public CRYPTOAPI_BLOB Parameters;
}
