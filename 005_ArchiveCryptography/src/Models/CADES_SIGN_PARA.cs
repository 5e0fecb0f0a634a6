using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

/// <summary>
/// Parameters of CadesMsgEnhanceSignature; the pointers are filled by CadesSignParaWrapper.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct CADES_SIGN_PARA
{
    public int dwSize;

    public int dwCadesType;

    public nint pSignerCert;

    [MarshalAs(UnmanagedType.LPStr)]
    public string szHashAlgorithm;

    public nint hAdditionalStore;

    public nint pTspConnectionPara;

    public nint pProxyPara;

    public nint pCadesExtraPara;

    public int cAdditionalOCSPServices;

    public nint rgAdditionalOCSPServices;
}

[StructLayout(LayoutKind.Sequential)]
public struct CADES_SERVICE_CONNECTION_PARA
{
    public int dwSize;

    public nint wszUri;

    public nint pAuthPara;
}

[StructLayout(LayoutKind.Sequential)]
public struct CADES_PROXY_PARA
{
    public int dwSize;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string wszProxyUri;

    public nint pProxyAuthPara;
}

/// <summary>
/// A class, so that "not set" is null; marshalled by value into the memory its wrapper owns.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public class CADES_AUTH_PARA
{
    public int dwSize = Marshal.SizeOf<CADES_AUTH_PARA>();

    public NativeConstants.CAdESAuthType dwAuthType;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string wszUsername;

    [MarshalAs(UnmanagedType.LPWStr)]
    public string wszPassword;

    public nint pClientCertificate;
}

[StructLayout(LayoutKind.Sequential)]
public class CADES_EXTRA_PARA
{
    public int dwSize = Marshal.SizeOf<CADES_EXTRA_PARA>();
}

/// <summary>
/// cValue CRYPTOAPI_BLOBs at rgValue, allocated by libcades and freed with CadesFreeBlobArray.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct CADES_BLOB_ARRAY
{
    public uint cValue;

    public nint rgValue;
}
