using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

/// <summary>
/// Identifies a certificate; dwIdChoice (NativeConstants.CertId) tells which union member is set.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct CERT_ID
{
    public uint dwIdChoice;

    public CERT_ID_UNION Value;
}

[StructLayout(LayoutKind.Sequential)]
public struct CERT_ISSUER_SERIAL_NUMBER
{
    public CRYPTOAPI_BLOB Issuer;

    public CRYPTOAPI_BLOB SerialNumber;
}
