/*
 * Sequential layouts that let Marshal copy the native signed-message and signer descriptions to
 * and from unmanaged memory field by field. Each count field goes with the pointer that follows
 * it. For example, cSigners gives the number of CMSG_SIGNER_ENCODE_INFO entries at rgSigners.
 */
using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

[StructLayout(LayoutKind.Sequential)]
public struct CMSG_SIGNED_ENCODE_INFO
{
    /// <summary>
    /// Native code reads cbSize as the byte size of the structure it receives.
    /// </summary>
    public int cbSize;

    public int cSigners;

    public nint rgSigners;

    public int cCertEncoded;

    public nint rgCertEncoded;

    public int cCrlEncoded;

    public nint rgCrlEncoded;
}

/// <summary>
/// The CMS form of the signer description (with SignerId and HashEncryptionAlgorithm).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct CMSG_SIGNER_ENCODE_INFO
{
    public int cbSize;

    public nint pCertInfo;

    public nint hCryptProv;

    public uint dwKeySpec;

    public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;

    public nint pvHashAuxInfo;

    public int cAuthAttr;

    public nint rgAuthAttr;

    public int cUnauthAttr;

    public nint rgUnauthAttr;

    public CERT_ID SignerId;

    public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;

    public nint pvHashEncryptionAuxInfo;
}
