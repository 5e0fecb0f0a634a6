/*
 * Finds which certificate inside a DER-encoded PKCS#7 signature belongs to a given signer, and
 * reads the issuer, subject and expiry date of a DER certificate. Signer lookup opens the message
 * for decoding and fetches the signer's certificate information. It then walks every certificate
 * embedded in the message, builds a native context for each and compares it with that information
 * through CertCompareCertificate. The first match is returned either as DER bytes or as an owned
 * context handle, and any failed query yields null rather than an exception. Each certificate
 * reader builds a temporary context, reads its fields through CertInfo and disposes the context
 * before returning.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Archive.Cryptography.Models;

namespace Archive.Cryptography.Helpers;

public static class CertificateExtractor
{
    /// <summary>
    ///     Пытается извлечь подписанта из подписи (DER, bare PKCS#7).
    /// </summary>
    /// <param name="signatureRaw">Подпись (DER).</param>
    /// <returns>Сертификат, в формате DER.</returns>
    public static byte[]? ExtractSigner(byte[] signatureRaw)
    {
        // Signer index 0 selects the first signer in the message.
        return ExtractSigner(signatureRaw, 0);
    }

    /// <summary>
    ///     Пытается извлечь подписанта из подписи (DER, bare PKCS#7).
    /// </summary>
    /// <param name="signatureRaw">Подпись (DER).</param>
    /// <param name="signerId">Индекс подписанта.</param>
    /// <returns>Сертификат, в формате DER.</returns>
    public static byte[]? ExtractSigner(byte[] signatureRaw, uint signerId)
    {
        // The decoded message handle is released when the method returns, including on every early
        // null.
        using var hMessage = PkcsUtils.OpenToDecode(signatureRaw, true);

        var bufferSize = 0u;
        // The first call with a null buffer only reports the required size in bufferSize; the
        // second call fills a buffer of that size.
        var result = NativeMethods.CryptMsgGetParam(hMessage, 7, signerId,
                                                    IntPtr.Zero, ref bufferSize);
        if (!result)
        {
            return null;
        }
        // The signer buffer stays allocated for the whole loop because every comparison reads it,
        // and it is freed in the finally block.
        var signerInfoBuffer = new HGlobalSafeHandle((int)bufferSize);
        try
        {
            result = NativeMethods.CryptMsgGetParam(hMessage, 7, signerId,
                                                    (IntPtr)signerInfoBuffer, ref bufferSize);
            if (!result)
            {
                return null;
            }

            uint numOfCertificates = 0;
            // The byte count is 4 because the result is written into a single uint.
            uint numOfCertificateBytes = 4;
            result = NativeMethods.CryptMsgGetParam(hMessage, 11, signerId,
                                                    ref numOfCertificates, ref numOfCertificateBytes);
            if (!result)
            {
                return null;
            }

            // Each certificate in the message is tried in order. A certificate that cannot be read
            // or parsed is skipped instead of ending the search.
            for (var i = 0u; i < numOfCertificates; i++)
            {
                var certificateBufferSize = 0u;
                result = NativeMethods.CryptMsgGetParam(hMessage, 12, i,
                                                            IntPtr.Zero, ref certificateBufferSize);
                if (!result)
                {
                    continue;
                }
                var certificateBytes = new byte[certificateBufferSize];
                result = NativeMethods.CryptMsgGetParam(hMessage, 12, i,
                                                            certificateBytes, ref certificateBufferSize);
                if (!result)
                {
                    continue;
                }

                // The context is disposed at the end of every iteration, so only the byte copy
                // survives after a match.
                using var certificateCtx = new SafeCertContextHandle(
                    NativeMethods.CertCreateCertificateContext(
                        NativeMethods.X509_ASN_ENCODING |
                        NativeMethods.PKCS_7_ASN_ENCODING,
                        certificateBytes,
                        certificateBytes.Length));

                if (certificateCtx.IsInvalid)
                {
                    continue;
                }

                var certContext = Marshal.PtrToStructure<CERT_CONTEXT>(certificateCtx.DangerousGetHandle());

                // CertCompareCertificate matches on issuer name and serial number, so the
                // certificate whose identifiers equal those in the signer buffer is the signer's
                // certificate.
                if (NativeMethods.CertCompareCertificate(
                    NativeMethods.X509_ASN_ENCODING |
                    NativeMethods.PKCS_7_ASN_ENCODING,
                    certContext.pCertInfo,
                    (IntPtr)signerInfoBuffer))
                {
                    return certificateBytes;
                }
            }

            // Null when no embedded certificate matches, for example when the signature carries no
            // certificates at all.
            return null;
        }
        finally
        {
            signerInfoBuffer?.Dispose();
        }
    }

    /// <summary>
    /// Performs the same search as ExtractSigner but returns the matching certificate as a native
    /// context handle that the caller owns and must dispose. A context that does not match is
    /// disposed before the next attempt.
    /// </summary>
    public static SafeCertContextHandle? ExtractSignerContext(byte[] signatureRaw, uint signerId)
    {
        using var hMessage = PkcsUtils.OpenToDecode(signatureRaw, true);

        var bufferSize = 0u;
        var result = NativeMethods.CryptMsgGetParam(hMessage, 7, signerId,
                                                IntPtr.Zero, ref bufferSize);
        if (!result)
        {
            return null;
        }
        var signerInfoBuffer = new HGlobalSafeHandle((int)bufferSize);
        try
        {
            result = NativeMethods.CryptMsgGetParam(hMessage, 7, signerId,
                                                    (IntPtr)signerInfoBuffer, ref bufferSize);
            if (!result)
            {
                return null;
            }

            uint numOfCertificates = 0;
            uint numOfCertificateBytes = 4;
            result = NativeMethods.CryptMsgGetParam(hMessage, 11, signerId,
                                                    ref numOfCertificates, ref numOfCertificateBytes);
            if (!result)
            {
                return null;
            }

            for (var i = 0u; i < numOfCertificates; i++)
            {
                var certificateBufferSize = 0u;
                result = NativeMethods.CryptMsgGetParam(hMessage, 12, i,
                                                            IntPtr.Zero, ref certificateBufferSize);
                if (!result)
                {
                    continue;
                }
                var certificateBytes = new byte[certificateBufferSize];
                result = NativeMethods.CryptMsgGetParam(hMessage, 12, i,
                                                            certificateBytes, ref certificateBufferSize);
                if (!result)
                {
                    continue;
                }

                var certificateCtx = new SafeCertContextHandle(
                    NativeMethods.CertCreateCertificateContext(
                        NativeMethods.X509_ASN_ENCODING |
                        NativeMethods.PKCS_7_ASN_ENCODING,
                        certificateBytes,
                        certificateBytes.Length));

                if (!certificateCtx.IsInvalid)
                {
                    var certContext = Marshal.PtrToStructure<CERT_CONTEXT>(certificateCtx.DangerousGetHandle());

                    if (NativeMethods.CertCompareCertificate(
                        NativeMethods.X509_ASN_ENCODING |
                        NativeMethods.PKCS_7_ASN_ENCODING,
                        certContext.pCertInfo,
                        (IntPtr)signerInfoBuffer))
                    {
                        // Returned undisposed because ownership passes to the caller, which is why
                        // this handle is not declared with using.
                        return certificateCtx;
                    }

                    certificateCtx.Dispose();
                }
            }

            return null;
        }
        finally
        {
            signerInfoBuffer?.Dispose();
        }
    }

    /// <summary>
    ///     Возвращает издателя по умолчанию.
    /// </summary>
    /// <param name="certificateRaw">Сертификат.</param>
    /// <returns>Distinguished Name</returns>
    public static DistinguishedName? ExtractIssuerDn(byte[] certificateRaw)
    {
        // Both encoding flags are passed together, the usual CryptoAPI combination for DER
        // certificates. Input that cannot be parsed gives an invalid handle and a null result.
        using var certificateCtx = new SafeCertContextHandle(
            NativeMethods.CertCreateCertificateContext(
                NativeMethods.X509_ASN_ENCODING |
                NativeMethods.PKCS_7_ASN_ENCODING,
                certificateRaw,
                certificateRaw.Length));
        if (certificateCtx.IsInvalid)
        {
            return null;
        }

        var certContext = Marshal.PtrToStructure<CERT_CONTEXT>(certificateCtx.DangerousGetHandle());
        // CertInfo is built from the CERT_INFO pointer inside the context, so it is created while
        // the context is still alive.
        var certInfo = new CertInfo(certContext.pCertInfo);
        // Null when the issuer name has no encoded bytes.
        if (certInfo.Issuer.Data == null)
        {
            return null;
        }

        return new DistinguishedName(certInfo.Issuer.Data);
    }

    /// <summary>
    ///     Возвращает субъект по умолчанию.
    /// </summary>
    /// <param name="certificateRaw">Сертификат.</param>
    /// <returns>Distinguished Name</returns>
    public static DistinguishedName? ExtractSubjectName(byte[] certificateRaw)
    {
        using var certificateCtx = new SafeCertContextHandle(
            NativeMethods.CertCreateCertificateContext(
                NativeMethods.X509_ASN_ENCODING |
                NativeMethods.PKCS_7_ASN_ENCODING,
                certificateRaw,
                certificateRaw.Length));
        if (certificateCtx.IsInvalid)
        {
            return null;
        }

        var certContext = Marshal.PtrToStructure<CERT_CONTEXT>(certificateCtx.DangerousGetHandle());
        var certInfo = new CertInfo(certContext.pCertInfo);
        if (certInfo.Subject.Data == null)
        {
            return null;
        }

        // Same steps as ExtractIssuerDn, but using the subject name blob.
        return new DistinguishedName(certInfo.Subject.Data);
    }

    /// <summary>
    ///     Возвращает дату окончания действия.
    /// </summary>
    /// <param name="certificateRaw">Сертификат.</param>
    /// <returns>Дата окончания действия.</returns>
    public static DateTimeOffset? ExtractExpirationDate(byte[] certificateRaw)
    {
        using var certificateCtx = new SafeCertContextHandle(
            NativeMethods.CertCreateCertificateContext(
                NativeMethods.X509_ASN_ENCODING |
                NativeMethods.PKCS_7_ASN_ENCODING,
                certificateRaw,
                certificateRaw.Length));
        if (certificateCtx.IsInvalid)
        {
            return null;
        }

        var certContext = Marshal.PtrToStructure<CERT_CONTEXT>(certificateCtx.DangerousGetHandle());
        // The context is disposed only after NotAfter is read, because the CERT_INFO lives inside
        // it.
        var certInfo = new CertInfo(certContext.pCertInfo);

        // Returns whatever date CertInfo produced from the certificate's not-after field, with no
        // check against the current time.
        return certInfo.NotAfter;
    }
}
