/*
 * Native certificate extension: identifier pointer, critical flag held as a uint, and encoded
 * value.
 */
using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

[StructLayout(LayoutKind.Sequential)]
internal struct CERT_EXTENSION
{
    public nint pszObjId;

    public uint fCritical;

    public CRYPT_OBJID_BLOB Value;
}
