/*
 * Mirrors a native certificate context with raw pointers, so reading its encoded bytes or info
 * needs unsafe code.
 */
using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

[StructLayout(LayoutKind.Sequential)]
public struct CERT_CONTEXT_UNSAFE
{
    public MsgEncodingType dwCertEncodingType;

    public unsafe byte* pbCertEncoded;

    public int cbCertEncoded;

    public unsafe CERT_INFO* pCertInfo;

    public nint hCertStore;
};
