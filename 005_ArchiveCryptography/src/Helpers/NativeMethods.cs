/*
 * The CryptoAPI (libcapi20) and CAdES (libcades) entry points of CryptoPro CSP that the cryptography
 * layer calls, with the constants its callers take from here. SetLastError keeps the native error
 * readable after each call, as in SafeCryptMsgHandle.
 */
using System.Runtime.InteropServices;
using Archive.Cryptography.Models;

namespace Archive.Cryptography.Helpers;

public static class NativeMethods
{
    private const string Capi = "libcapi20";
    private const string Cades = "libcades";

    public const uint X509_ASN_ENCODING = NativeConstants.X509_ASN_ENCODING,
        PKCS_7_ASN_ENCODING = NativeConstants.PKCS_7_ASN_ENCODING,
        CERT_X500_NAME_STR = (uint)NativeConstants.CertNameStrTypeAndFlags.CERT_X500_NAME_STR;

    public const string szOID_COMMON_NAME = NativeConstants.szOID_COMMON_NAME;

    /// <summary>
    /// Copies count bytes from native memory into a new array.
    /// </summary>
    public static byte[] PtrToArray(nint ptr, int count)
    {
        var result = new byte[count];
        Marshal.Copy(ptr, result, 0, count);
        return result;
    }

    [DllImport(Capi, SetLastError = true)]
    public static extern int GetLastError();

    [DllImport(Capi, SetLastError = true)]
    public static extern int CryptGetMessageSignerCount(uint dwMsgEncodingType, nint pbSignedBlob, uint cbSignedBlob);

    [DllImport(Capi, SetLastError = true)]
    public static extern nint CryptMsgOpenToDecode(uint dwMsgEncodingType, uint dwFlags, uint dwMsgType, nint hCryptProv, nint pRecipientInfo, nint pStreamInfo);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptMsgUpdate(SafeCryptMsgHandle hCryptMsg, byte[] pbData, uint cbData, bool fFinal);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptMsgGetParam(SafeCryptMsgHandle hCryptMsg, uint dwParamType, uint dwIndex, nint pvData, ref uint pcbData);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptMsgGetParam(SafeCryptMsgHandle hCryptMsg, uint dwParamType, uint dwIndex, byte[]? pvData, ref uint pcbData);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptMsgGetParam(SafeCryptMsgHandle hCryptMsg, uint dwParamType, uint dwIndex, ref uint pvData, ref uint pcbData);

    [DllImport(Capi, SetLastError = true)]
    public static extern nint CertCreateCertificateContext(uint dwCertEncodingType, byte[] pbCertEncoded, int cbCertEncoded);

    [DllImport(Capi, SetLastError = true)]
    public static extern nint CertCreateCertificateContext(uint dwCertEncodingType, nint pbCertEncoded, int cbCertEncoded);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CertFreeCertificateContext(nint pCertContext);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CertCompareCertificate(uint dwCertEncodingType, nint pCertId1, nint pCertId2);

    [DllImport(Capi, EntryPoint = "CryptAcquireContextA", CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern bool CryptAcquireContext(out SafeCryptProviderHandle phProv, string? pszContainer, string? pszProvider, uint dwProvType, uint dwFlags);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptAcquireCertificatePrivateKey(nint pCert, uint dwFlags, nint pvParameters, out SafeCryptProviderHandle phCryptProv, ref uint pdwKeySpec, out bool pfCallerFreeProv);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptReleaseContext(nint hProv, uint dwFlags);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptCreateHash(SafeCryptProviderHandle hProv, uint algid, nint hKey, uint dwFlags, out SafeCryptHashHandle phHash);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptHashData(SafeCryptHashHandle hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptGetHashParam(SafeCryptHashHandle hHash, uint dwParam, byte[]? pbData, ref uint pdwDataLen, uint dwFlags);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptDestroyHash(nint hHash);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptDestroyKey(nint hKey);

    [DllImport(Capi, CharSet = CharSet.Ansi, SetLastError = true)]
    public static extern nint CryptFindOIDInfo(NativeConstants.CryptOidInfoKeyType dwKeyType, string pvKey, uint dwGroupId);

    /// <summary>
    /// pszX500 is a native wide (UTF-32) string, see CrossPlatformWideStringMarshaller.
    /// </summary>
    [DllImport(Capi, SetLastError = true)]
    public static extern bool CertStrToNameW(uint dwCertEncodingType, nint pszX500, uint dwStrType, nint pvReserved, byte[]? pbEncoded, ref int pcbEncoded, nint ppszError);

    [DllImport(Capi, SetLastError = true)]
    public static extern bool CryptDecodeObject(uint dwCertEncodingType, nint lpszStructType, byte[] pbEncoded, int cbEncoded, uint dwFlags, nint pvStructInfo, ref int pcbStructInfo);

    [DllImport(Cades, SetLastError = true)]
    public static extern bool CadesMsgEnhanceSignature(SafeCryptMsgHandle hCryptMsg, uint dwSignatureIndex, ref CADES_SIGN_PARA pSignPara);

    [DllImport(Cades, SetLastError = true)]
    public static extern bool CadesMsgGetArchiveTimestamps(SafeCryptMsgHandle hCryptMsg, uint dwSignatureIndex, uint dwFlags, nint pReserved, out nint ppTimestamps);

    [DllImport(Cades, SetLastError = true)]
    public static extern bool CadesMsgGetCertificateValues(SafeCryptMsgHandle hCryptMsg, uint dwSignatureIndex, out nint ppCertificateValues);

    [DllImport(Cades, SetLastError = true)]
    public static extern bool CadesFreeBlobArray(nint pBlobArray);
}
