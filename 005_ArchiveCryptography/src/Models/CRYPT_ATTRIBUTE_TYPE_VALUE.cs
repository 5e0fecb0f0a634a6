/*
 * Identifier, marshalled as an ANSI string, paired with one encoded value blob.
 */
using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

public struct CRYPT_ATTRIBUTE_TYPE_VALUE
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string pszObjId;

    public CRYPTOAPI_BLOB Value;
}
