using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

/// <summary>
/// The decoded certificate fields, in the native field order.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct CERT_INFO
{
    public uint dwVersion;

    public CRYPTOAPI_BLOB SerialNumber;

    public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;

    public CRYPTOAPI_BLOB Issuer;

    public FILETIME NotBefore;

    public FILETIME NotAfter;

    public CRYPTOAPI_BLOB Subject;

    public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;

    public CRYPT_BIT_BLOB IssuerUniqueId;

    public CRYPT_BIT_BLOB SubjectUniqueId;

    public uint cExtension;

    public nint rgExtension;
}
