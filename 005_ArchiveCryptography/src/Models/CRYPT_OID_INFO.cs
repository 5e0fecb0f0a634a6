/*
 * One object identifier entry: ANSI identifier, name pointer, group, algorithm id, extra data and
 * CNG algorithm pointers.
 */
using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

public struct CRYPT_OID_INFO
{
    public int cbSize;

    [MarshalAs(UnmanagedType.LPStr)]
    public string pszOID;

    public nint pwszName;

    public uint dwGroupId;

    public uint AlgId;

    public CRYPTOAPI_BLOB ExtraInfo;

    public nint pwszCNGAlgid;

    public nint pwszCNGExtraAlgid;
}
