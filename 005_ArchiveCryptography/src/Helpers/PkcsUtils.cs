/*
 * Opens DER-encoded CMS (PKCS#7) messages for decoding through CryptoAPI and reads their parameters
 * with the usual two calls (size first, then data). Failures throw with the native error code.
 */
using Archive.Cryptography.Models;

namespace Archive.Cryptography.Helpers;

public static class PkcsUtils
{
    /// <summary>
    /// Decodes raw; for a detached signature the signed content, when given, is fed after it.
    /// The caller owns and disposes the returned handle.
    /// </summary>
    public static SafeCryptMsgHandle OpenToDecode(byte[] raw, bool detached, byte[]? content = null)
    {
        var hMessage = new SafeCryptMsgHandle(NativeMethods.CryptMsgOpenToDecode(
            NativeConstants.X509_ASN_ENCODING | NativeConstants.PKCS_7_ASN_ENCODING,
            detached ? NativeConstants.CMSG_DETACHED_FLAG : 0, 0, 0, 0, 0));
        if (hMessage.IsInvalid)
        {
            throw new InvalidOperationException($"CryptMsgOpenToDecode() error: 0x{NativeMethods.GetLastError():x}");
        }

        if (!NativeMethods.CryptMsgUpdate(hMessage, raw, (uint)raw.Length, true)
            || (content != null && !NativeMethods.CryptMsgUpdate(hMessage, content, (uint)content.Length, true)))
        {
            var error = NativeMethods.GetLastError();
            hMessage.Dispose();
            throw new InvalidOperationException($"CryptMsgUpdate() error: 0x{error:x}");
        }

        return hMessage;
    }

    public static void GetParam(SafeCryptMsgHandle hMessage, uint paramType, uint index, out byte[] value)
    {
        uint size = 0;
        if (!NativeMethods.CryptMsgGetParam(hMessage, paramType, index, (byte[]?)null, ref size))
        {
            throw new InvalidOperationException($"CryptMsgGetParam({paramType}, null) error: 0x{NativeMethods.GetLastError():x}");
        }

        value = new byte[size];
        if (!NativeMethods.CryptMsgGetParam(hMessage, paramType, index, value, ref size))
        {
            throw new InvalidOperationException($"CryptMsgGetParam({paramType}) error: 0x{NativeMethods.GetLastError():x}");
        }
    }
}
