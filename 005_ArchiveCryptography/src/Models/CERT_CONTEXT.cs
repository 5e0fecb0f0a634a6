using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

/// <summary>
/// CERT_CONTEXT_UNSAFE with plain pointers, for Marshal.PtrToStructure.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct CERT_CONTEXT
{
    public MsgEncodingType dwCertEncodingType;

    public nint pbCertEncoded;

    public int cbCertEncoded;

    public nint pCertInfo;

    public nint hCertStore;
}
