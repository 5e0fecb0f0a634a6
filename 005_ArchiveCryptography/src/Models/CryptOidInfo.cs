/*
 * Reads a native OID information structure at a given address and copies its fields into managed
 * properties. The wide-character name becomes a string and the extra-info blob becomes managed
 * bytes, so the object keeps no native pointers once the constructor returns.
 */
using System.Runtime.InteropServices;
using Archive.Cryptography.Helpers;
using static Archive.Cryptography.Helpers.CrossPlatformWideStringMarshaller;
using static Archive.Cryptography.Helpers.NativeMethods;

namespace Archive.Cryptography.Models;

#pragma warning disable CA1069 // Значения enum-типов не должны дублироваться

public class CryptOidInfo : QSMarshalDisposer<CRYPT_OID_INFO>
{
    public string Oid { get; }

    public string Name { get; }

    public uint GroupId { get; }

    public uint AlgId { get; }

    public CryptDataBlob ExtraInfo { get; }


    public CryptOidInfo(nint unmanaged)
    {
        var nativeInfo = Marshal.PtrToStructure<CRYPT_OID_INFO>(unmanaged);
        Oid = nativeInfo.pszOID;
        Name = ToManaged(nativeInfo.pwszName);
        ExtraInfo = new CryptDataBlob(nativeInfo.ExtraInfo);
        GroupId = nativeInfo.dwGroupId;
        AlgId = nativeInfo.AlgId;
    }
}
