/*
 * Attribute whose identifier is marshalled as an ANSI string, with cValue values behind rgValue.
 */
using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

public struct CRYPT_ATTRIBUTE
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string pszObjId;

    public uint cValue;

    public nint rgValue;
}
