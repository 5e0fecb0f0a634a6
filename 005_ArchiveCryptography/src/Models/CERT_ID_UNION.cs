using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

/// <summary>
/// Represents a structure that contains information for identifying a certificate.
/// </summary>
[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
public struct CERT_ID_UNION
{
    /// <summary>
    /// All three members share offset zero, so only the one chosen by the identifier's choice field
    /// is meaningful.
    /// </summary>
    [FieldOffset(0)]
    public CERT_ISSUER_SERIAL_NUMBER IssuerSerialNumber;

    [FieldOffset(0)]
    public CRYPTOAPI_BLOB KeyId;

    [FieldOffset(0)]
    public CRYPTOAPI_BLOB HashId;
}
