/*
 * Length cbData paired with the encoded identifier bytes, in sequential layout.
 */
using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

[StructLayout(LayoutKind.Sequential)]
internal struct CRYPT_OBJID_BLOB
{
    public uint cbData;

    public byte[] pbData;
}
