/*
 * Enhances each signer of an attached CMS/CAdES signature through native CAdES calls and returns
 * the earliest expiry among the certificates that signed each signer's last archive timestamp.
 * VerifyAndEnhanceSignature decodes the bytes into one message handle and lets
 * InnerEnhanceSignature upgrade each signer in place on that handle. Each signer is tried first
 * with its own OCSP/TSP pairs and then with the configured default TSP. It then reads back the
 * re-encoded message through GetCmsgEncodedMessage and asks GetArchiveTimestampExpirationDate for
 * each signer's date. Native failures are turned into text by FormatCadesException using the two
 * error tables. The only shared state is the configuration built from options in the constructor.
 */
using Archive.Cryptography.Helpers;
using Archive.Cryptography.Logging;
using Archive.Cryptography.Models;
using Archive.Cryptography.SignatureEnhance.Loggers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using NortaVio.Archive.Base;
using Archive.Configuration.Options;

namespace Archive.Cryptography.SignatureEnhance
{
    public class SignatureEnhancer(ISignatureEnhancerLogger logger, IOptions<SignatureEnhancementOptions> options) : ISignatureEnhancer
    {
        /// <summary>
        /// Every message decode in this class, the nested timestamp token included, opens data as
        /// attached rather than detached.
        /// </summary>
        private const bool IsDetached = false;
        private readonly ISignatureEnhancerLogger _logger = logger;
        /// <summary>
        /// Built once here, so invalid TSP address or CAdES type options throw when the enhancer is
        /// constructed, not on first use.
        /// </summary>
        private readonly SignatureEnhancerConfiguration _configuration = SignatureEnhancerConfiguration.From(options.Value);

        public int GetNumberOfSigners(byte[] signature)
        {
            using var _ = _logger.BeginFunctionScope("GetNumberOfSigners");
            _logger.DebugFunctionBegin();

            // The wrapper lives until the method returns, so the pointer read from it is only used
            // while the wrapper is alive.
            using var marshalled = new CryptDataBlob(signature);
            var pointer = marshalled.MarshalStructure().pbData;
            ((ICryptographyLogger)_logger).DebugPinvokeBegin("CryptGetMessageSignerCount");
            // The native count is unsigned; the unchecked cast turns any value above int.MaxValue
            // negative, which the check below treats as failure and reports with the thread's last
            // error.
            var numberOfSigners = unchecked((int)NativeMethods.CryptGetMessageSignerCount(NativeConstants.X509_ASN_ENCODING | NativeConstants.PKCS_7_ASN_ENCODING, pointer, (uint)signature.Length));
            if (numberOfSigners < 0)
            {
                var lastError = NativeMethods.GetLastError();
                ((ICryptographyLogger)_logger).ErrorPinvoke(lastError, "CryptGetMessageSignerCount");
                throw new InvalidOperationException($"Error during CryptGetMessageSignerCount(). Error code: 0x{lastError:x}.");
            }
            ((ICryptographyLogger)_logger).DebugPinvokeEnd("CryptGetMessageSignerCount");

            _logger.DebugFunctionEnd("GetNumberOfSigners", numberOfSigners);
            return numberOfSigners;
        }

        /// <summary>
        /// Enhances signer indexes 0 to NumberOfSigners-1 on one decoded handle and returns the
        /// re-encoded bytes with the earliest archive timestamp certificate expiry among those
        /// signers. The signer count is taken from the parameters, not read from the signature.
        /// </summary>
        public (byte[], DateTime) VerifyAndEnhanceSignature(byte[] signatureRaw, EnhancementParameters parameters)
        {
            using var _ = _logger.BeginFunctionScope("VerifyAndEnhanceSignature");
            _logger.DebugFunctionBegin();
            _logger.DebugProcessingBegin();

            _logger.DebugSignatureDecodeBegin();
            var gwatch = Stopwatch.StartNew();
            using var signature = PkcsUtils.OpenToDecode(signatureRaw, IsDetached, null);
            var numberOfSigners = parameters.NumberOfSigners;
            _logger.DebugSignatureDecodeEnd();

            _logger.DebugParameterSetupBegin();
            // For each signer, the listed pairs are tried in order and the first success ends that
            // signer. If there is no list or every pair fails, a final attempt with the default
            // TSP and no extra OCSP runs, and only its failure aborts the call. Example: with
            // pairs A and B, where A fails and B succeeds, there are two native calls and no
            // default call.
            for (int signerId = 0; signerId < numberOfSigners; signerId++)
            {
                // Throws IndexOutOfRangeException if the array is shorter than NumberOfSigners.
                var additionalServices = parameters.AdditionalServices[signerId];
                if (additionalServices.HasValue)
                {
                    var enhanced = false;
                    foreach (var service in additionalServices.Value)
                    {
                        var result = InnerEnhanceSignature(signature, signerId, service);
                        if (!result.IsErr)
                        {
                            enhanced = true;
                            break;
                        }

                        _logger.InnerLogger.LogWarning("Enhancement with additional services (OCSP = {ocspUrl}, TSP = {tspUrl}) failed for signer {signerId}.", service.OcspUrl, service.TspUrl ?? _configuration.DefaultTspAddress.ToString(), signerId);
                        var _error = result.Error;
                    }

                    if (enhanced) continue;

                    _logger.InnerLogger.LogWarning("Enhancement with all additional services failed for signer {signerId}.", signerId);
                }

                // Also reached directly when the signer's entry is None.
                var res = InnerEnhanceSignature(signature, signerId);
                if (res.IsErr)
                {
                    var ex = res.Error.ToException();
                    _logger.ErrorGeneric(ex, "Error during enhancement.");
                    // Earlier signers are already enhanced on the handle, but nothing is returned,
                    // so the caller keeps only its original bytes.
                    throw ex;
                }
            }
            // Read once, after all signers are enhanced, so the bytes carry every signer's new
            // attributes.
            var newSignatureRaw = GetCmsgEncodedMessage(signature);
            // Starts at MaxValue, so with zero signers both loops are skipped and MaxValue is
            // returned alongside the re-encoded bytes. Example: if signer 0's certificate expires
            // later than signer 1's, the value after the loop is signer 1's.
            DateTime? minExpirationDate = DateTime.MaxValue;
            for (int signerId = 0; signerId < numberOfSigners; signerId++)
            {
                // Re-decodes the new bytes for each signer instead of reusing the working handle.
                var expirationDate = GetArchiveTimestampExpirationDate(newSignatureRaw, (uint)signerId);
                if (expirationDate == null)
                {
                    _logger.InnerLogger.LogError("Unable to extract new expiration date from signer {signerId}.", signerId);
                    throw new InvalidOperationException("Error during signature enhancement: unable to extract new expiration date.");
                }

                if (expirationDate < minExpirationDate) minExpirationDate = expirationDate;
            }

            var stopTime = gwatch.ElapsedMilliseconds;
            _logger.DebugFunctionEnd("VerifyAndEnhanceSignature", stopTime);
            return (newSignatureRaw, minExpirationDate.Value);
        }

        /// <summary>
        /// Decodes the bytes into a short-lived handle that is disposed when this overload returns.
        /// </summary>
        public DateTime? GetArchiveTimestampExpirationDate(byte[] signatureRaw, uint signerId)
        {
            using var signature = PkcsUtils.OpenToDecode(signatureRaw, IsDetached, null);
            return GetArchiveTimestampExpirationDate(signature, signerId);
        }

        /// <summary>
        /// Finds the certificate that signed the signer's last archive timestamp and returns its
        /// NotAfter as local time. It searches first among the certificates embedded in the
        /// timestamp token, then in the token's certificate values. Each failure throws
        /// InvalidOperationException, and the finally block releases whatever native handles and
        /// contexts are still held.
        /// </summary>
        public DateTime? GetArchiveTimestampExpirationDate(SafeCryptMsgHandle safeCryptMsgHandle, uint signerId)
        {
            using var _ = _logger.BeginFunctionScope("GetArchiveTimestampExpirationDate");
            _logger.DebugFunctionBegin();
            var gwatch = Stopwatch.StartNew();

            nint patts = IntPtr.Zero;       // указатель на массив штампов времени
            nint signCertificate = IntPtr.Zero; // указатель на сертификат подписи
            nint pCertContext = IntPtr.Zero; // указатель на текущий сертификат
            nint allCertificatesBlobArray = IntPtr.Zero; // указатель на массив сертификатов для верификации
            SafeCryptMsgHandle? hTsp = null;
            try
            {
                // Получить массив вложенных подписей для поиска штампов
                if (!NativeMethods.CadesMsgGetArchiveTimestamps(safeCryptMsgHandle,
                    signerId,
                    1u,
                    IntPtr.Zero,
                    out patts))
                {
                    var error = NativeMethods.GetLastError();
                    throw new InvalidOperationException($"CadesMsgGetArchiveTimestamps() error: 0x{error:x}");
                }

                // Получим структуру массива штампов
                var blobArray = Marshal.PtrToStructure<CADES_BLOB_ARRAY>(patts);

                // Штампы не найдены?
                if (blobArray.cValue < 1) throw new InvalidOperationException("Timestamps not found (timestampBlobs.cValue < 1).");

                // Takes the last element: with cValue 3, the blob read sits at rgValue plus 2 ×
                // sizeof(CRYPTOAPI_BLOB).
                var tspBlob = Marshal.PtrToStructure<CRYPTOAPI_BLOB>(blobArray.rgValue + (int)(blobArray.cValue - 1) * Marshal.SizeOf<CRYPTOAPI_BLOB>());
                // Copied into a managed array so the timestamp token can be opened as its own CMS
                // message with the byte-array decode helper.
                byte[] tspBuffer = new byte[tspBlob.cbData];
                Marshal.Copy(tspBlob.pbData, tspBuffer, 0, tspBuffer.Length);
                hTsp = PkcsUtils.OpenToDecode(tspBuffer, false, null);

                uint numberOfCertsInTsp = 0;
                // Four bytes is the size of the uint that receives the count.
                uint dwLen = 4;
                if (!NativeMethods.CryptMsgGetParam(hTsp, NativeConstants.CMSG_CERT_COUNT_PARAM, 0, ref numberOfCertsInTsp, ref dwLen))
                {
                    int error = NativeMethods.GetLastError();
                    throw new InvalidOperationException($"CryptMsgGetParam(CMSG_CERT_COUNT_PARAM) error: 0x{error:x}");
                }

                // Получим CERT_ID сертификата подписи штампа
                dwLen = 0;
                // First call of a two-call pair: with a null buffer, dwLen receives the required
                // size, which sizes the unmanaged buffer for the second call.
                if (!NativeMethods.CryptMsgGetParam(hTsp, NativeConstants.CMSG_SIGNER_CERT_ID_PARAM, 0, (byte[]?)null, ref dwLen))
                {
                    int errorCode = NativeMethods.GetLastError();
                    throw new InvalidOperationException($"CryptMsgGetParam(CMSG_SIGNER_CERT_ID_PARAM, null) error: 0x{errorCode:x}");
                }

                using HGlobalSafeHandle pCertId = new((int)dwLen);
                if (!NativeMethods.CryptMsgGetParam(hTsp, NativeConstants.CMSG_SIGNER_CERT_ID_PARAM, 0, (nint)pCertId, ref dwLen))
                {
                    int error = NativeMethods.GetLastError();
                    throw new InvalidOperationException($"CryptMsgGetParam(CMSG_SIGNER_CERT_ID_PARAM) error: 0x{error:x}");
                }
                // The CERT_ID is read from memory still owned by pCertId, which lives until the
                // method returns, so the pointers inside it stay valid for the comparisons below.
                var certId = Marshal.PtrToStructure<CERT_ID>((nint)pCertId);

                // Сначала проходим по сертификатам из подписи штампа времени
                signCertificate = IntPtr.Zero;
                // dwLen is overwritten by the size query at the top of each iteration, so the
                // value left from the previous certificate does not matter.
                for (uint cert_idx = 0; cert_idx < numberOfCertsInTsp; cert_idx++)
                {
                    // Получим сертификат из штампа
                    if (!NativeMethods.CryptMsgGetParam(hTsp, NativeConstants.CMSG_CERT_PARAM, cert_idx, (byte[]?)null, ref dwLen))
                    {
                        var error = NativeMethods.GetLastError();
                        throw new InvalidOperationException($"CryptMsgGetParam(CMSG_CERT_PARAM, null) error: 0x{error:x}");
                    }

                    var certBuffer = new byte[dwLen];
                    if (!NativeMethods.CryptMsgGetParam(hTsp, NativeConstants.CMSG_CERT_PARAM, cert_idx, certBuffer, ref dwLen))
                    {
                        var error = NativeMethods.GetLastError();
                        throw new InvalidOperationException($"CryptMsgGetParam(CMSG_CERT_PARAM) error: 0x{error:x}");
                    }

                    // A new context is created per certificate: a non-matching one is freed right
                    // away, and a matching one is kept in signCertificate and ends the loop.
                    pCertContext = NativeMethods.CertCreateCertificateContext(
                        NativeConstants.X509_ASN_ENCODING | NativeConstants.PKCS_7_ASN_ENCODING,
                        certBuffer,
                        (int)dwLen);
                    if (pCertContext == nint.Zero)
                    {
                        var error = NativeMethods.GetLastError();
                        throw new InvalidOperationException($"CertCreateCertificateContext() error: 0x{error:x}");
                    }

                    var certContext = Marshal.PtrToStructure<CERT_CONTEXT>(pCertContext);
                    var certInfo = Marshal.PtrToStructure<CERT_INFO>(certContext.pCertInfo);
                    // Сравниваем сертификаты из штампа времени со значениями certId
                    if (CryptoHelper.CompareCertificates(certInfo, certId))
                    {
                        // pCertContext still points at the same context; both are cleared together
                        // after the single free further down.
                        signCertificate = pCertContext;
                        break;
                    }
                    NativeMethods.CertFreeCertificateContext(pCertContext);
                    pCertContext = nint.Zero;
                }

                // Если не нашли в штампе подписанта, то смотрим в служебных данных подписи
                if (signCertificate == nint.Zero)
                {
                    // Fallback search over the certificate values of the timestamp's signer 0.
                    // They are returned as a blob array that has to be released with
                    // CadesFreeBlobArray.
                    if (!NativeMethods.CadesMsgGetCertificateValues(
                            hTsp,
                            0u,
                            out allCertificatesBlobArray))
                    {
                        var error = NativeMethods.GetLastError();
                        throw new InvalidOperationException($"CadesMsgGetCertificateValues() error: 0x{error:x}");
                    }
                    var certsInSignature = Marshal.PtrToStructure<CADES_BLOB_ARRAY>(allCertificatesBlobArray);
                    for (int cert_idx = 0; cert_idx < certsInSignature.cValue; cert_idx++)
                    {
                        var blob = Marshal.PtrToStructure<CRYPTOAPI_BLOB>(certsInSignature.rgValue + cert_idx * Marshal.SizeOf<CRYPTOAPI_BLOB>());

                        pCertContext = NativeMethods.CertCreateCertificateContext(
                            NativeConstants.X509_ASN_ENCODING | NativeConstants.PKCS_7_ASN_ENCODING,
                            blob.pbData,
                            (int)blob.cbData);
                        if (pCertContext == nint.Zero)
                        {
                            var error = NativeMethods.GetLastError();
                            throw new InvalidOperationException($"CertCreateCertificateContext() error: 0x{error:x}");
                        }

                        var certContext = Marshal.PtrToStructure<CERT_CONTEXT>(pCertContext);
                        var certInfo = Marshal.PtrToStructure<CERT_INFO>(certContext.pCertInfo);
                        // Сравниваем сертификаты из подписи
                        if (CryptoHelper.CompareCertificates(certInfo, certId))
                        {
                            signCertificate = pCertContext;
                            break;
                        }
                        NativeMethods.CertFreeCertificateContext(pCertContext);
                        pCertContext = nint.Zero;
                    }

                    // Freed and zeroed here so the finally block does not free it a second time.
                    NativeMethods.CadesFreeBlobArray(allCertificatesBlobArray);
                    allCertificatesBlobArray = nint.Zero;
                }

                // TSP service certificate has to be found by now
                if (signCertificate == nint.Zero) throw new InvalidOperationException("TSP signer certificate not found.");

                // Получим срок окончания сертификата службы штампов
                var signCertInfo = Marshal.PtrToStructure<CERT_INFO>(Marshal.PtrToStructure<CERT_CONTEXT>(signCertificate).pCertInfo);
                // NotAfter is a FILETIME split into two 32-bit halves; high << 32 plus low
                // rebuilds the 64-bit value, and FromFileTime converts it to local time.
                DateTime expiration = DateTime.FromFileTime(((long)signCertInfo.NotAfter.ftTimeHigh << 32) + signCertInfo.NotAfter.ftTimeLow);

                // Освобождаем дескрипторы
                NativeMethods.CertFreeCertificateContext(signCertificate);
                // Both are zeroed because they hold the same pointer, which leaves finally nothing
                // to free twice.
                signCertificate = nint.Zero;
                pCertContext = nint.Zero;

                _logger.DebugFunctionEnd("GetArchiveTimestampExpirationDate", expiration.ToString(), gwatch.ElapsedMilliseconds);
                return expiration;
            }
            finally
            {
                // Runs on success and on every throw, and releases each native resource only if
                // its variable is still non-zero.
                if (hTsp != null && !hTsp.IsInvalid) hTsp.Dispose();

                if (allCertificatesBlobArray != nint.Zero)
                {
                    NativeMethods.CadesFreeBlobArray(allCertificatesBlobArray);
                    allCertificatesBlobArray = nint.Zero;
                }

                if (patts != nint.Zero)
                {
                    NativeMethods.CadesFreeBlobArray(patts);
                    patts = nint.Zero;
                }

                if (signCertificate != nint.Zero)
                {
                    NativeMethods.CertFreeCertificateContext(signCertificate);
                    signCertificate = nint.Zero;
                }

                if (pCertContext != nint.Zero)
                {
                    NativeMethods.CertFreeCertificateContext(pCertContext);
                    pCertContext = nint.Zero;
                }
            }
        }

        /// <summary>
        /// Runs one native enhancement of signerId on the shared handle and modifies it in place.
        /// It uses the given TSP/OCSP pair or, when null, the configured default TSP with no extra
        /// OCSP. Failure is returned as an Err value instead of thrown, so the caller can move on
        /// to the next pair.
        /// </summary>
        private Result<Unit, SignatureEnhancementError> InnerEnhanceSignature(SafeCryptMsgHandle signature, int signerId, AdditionalServices? additionalServices = null)
        {
            using var _ = _logger.BeginFunctionScope("InnerEnhanceSignature");
            _logger.DebugFunctionBegin();
            _logger.DebugParameterReceived(nameof(signerId), signerId);
            _logger.DebugParameterReceived(nameof(additionalServices), additionalServices);
            var gwatch = Stopwatch.StartNew();

            // Both wrappers stay alive until the method returns, which is after the native call
            // has used the structure marshalled from them.
            using var cadesSignPara = new CadesSignParaWrapper();
            using var cadesServiceConnectionPara = new CadesServiceConnectionParaWrapper();

            // With no pair, the configured default TSP address is used instead.
            if (additionalServices?.TspUrl != null)
            {
                var tspUrl = additionalServices.TspUrl;
                _logger.DebugSettingTspUrl(tspUrl);
                cadesServiceConnectionPara.TspService = tspUrl;
            }
            else
            {
                var tspUrl = _configuration.DefaultTspAddress.ToString();
                _logger.DebugSettingTspUrl(tspUrl);
                cadesServiceConnectionPara.TspService = tspUrl;
            }

            cadesSignPara.pTspConnectionPara = cadesServiceConnectionPara;
            // The CAdES type comes from configuration and is the same for every signer and every
            // attempt.
            cadesSignPara.dwCadesType = (int)_configuration.CadesTypeUint;

            if (_configuration.CadesUseOcspAuthorizedPolicy)
            {
                _logger.DebugParameterEnableCadesUseOcspAuthorizedPolicy();
                // ORs one fixed flag bit into the type value when the option is enabled and leaves
                // the configured bits as they are.
                cadesSignPara.dwCadesType |= 0x20000;
            }

            if (additionalServices?.OcspUrl != null)
            {
                var ocspUrl = additionalServices.OcspUrl;
                _logger.DebugSettingAdditionalOcspUrl(ocspUrl);
                // At most one extra OCSP address per attempt; null sends no extra OCSP list.
                cadesSignPara.AdditionlOcspServices = [ocspUrl];
            }
            else
            {
                _logger.DebugSettingAdditionalOcspUrl(null);
                cadesSignPara.AdditionlOcspServices = null;
            }

            _logger.DebugParameterMemoryAllocation();
            // Marshalled only after every field is set, so the native structure reflects all the
            // settings above.
            CADES_SIGN_PARA signPara = cadesSignPara.MarshalStructure();
            _logger.DebugParameterSetupEnd();

            // Усовершенствуем подпись
            _logger.DebugEnhancementBegin();
            // On success, the message behind the signature handle is updated in place, and nothing
            // is copied out here.
            if (!NativeMethods.CadesMsgEnhanceSignature(signature, (uint)signerId, ref signPara))
            {
                // Captured right after the failed call, before any logging runs.
                var errorCode = NativeMethods.GetLastError();
                var message = FormatCadesException(errorCode);
                _logger.ErrorEnhancement(errorCode, message);
                return Result.Err<Unit, SignatureEnhancementError>(SignatureEnhancementError.Pinvoke(errorCode, FormatCadesException(errorCode)));
            }
            _logger.DebugEnhancementEnd();

            _logger.DebugGetNewEnhancedSignature();
            _logger.DebugFunctionEnd("InnerEnhanceSignature", gwatch.ElapsedMilliseconds);
            return Result.Ok<Unit, SignatureEnhancementError>(default(Unit));
        }

        /// <summary>
        /// Reads the whole message back from the handle, so it includes the changes made by earlier
        /// CadesMsgEnhanceSignature calls on it.
        /// </summary>
        private static byte[] GetCmsgEncodedMessage(SafeCryptMsgHandle safeCryptMsgHandle)
        {
            PkcsUtils.GetParam(safeCryptMsgHandle, NativeConstants.CMSG_ENCODED_MESSAGE, 0, out var newSignatureRaw);
            return newSignatureRaw;
        }

        /// <summary>
        /// Keyed by the full 32-bit code; FormatCadesException consults it only for facility 1000.
        /// </summary>
        public readonly static Dictionary<uint, string> TspErrCodeDescriptions = new()
        {
            { 0xC3E80000, "При попытке отправки запроса возникла ошибка HTTP" },
            { 0xC3E80001, "Указанный тип аутентификации запрещен групповой политикой" },
            { 0xC3E80002, "Указанный тип аутентификации прокси-сервера запрещен групповой политикой" },
            { 0xC3E80003, "Указанная служба штампов запрещена групповой политикой" },
            { 0xC3E80004, "Использование поля Nonce запрещено групповой политикой" },
            { 0xC3E80010, "Указанный алгоритм хеширования запрещен групповой политикой" },
            { 0xC3E80011, "Указанный \"PolicyID\" запрещен групповой политикой" },
            { 0xC3E80020, "Значение полей \"Nonce\" запроса и штампа не совпадают" },
            { 0xC3E80021, "Не задан адрес службы штампов времени" },
            { 0xC3E80022, "Штамп времени просрочен (выдан слишком давно)" },
            { 0xC3E80023, "В запросе отсутствует хэш-значение" },
            { 0xC3E80024, "Получен ответ службы штампов времени с ошибкой" },
            { 0xC3E80040, "Истекла лицензия на TSP клиент" }
        };
        /// <summary>
        /// Consulted the same way, for facility 1001 codes.
        /// </summary>
        public readonly static Dictionary<uint, string> OcspErrCodeDescriptions = new()
        {
            { 0xC3E90000, "При попытке отправки запроса возникла ошибка HTTP" },
            { 0xC3E90001, "Указанный тип аутентификации запрещен групповой политикой" },
            { 0xC3E90002, "Указанный тип аутентификации прокси-сервера запрещен групповой политикой" },
            { 0xC3E90003, "Указанная служба OCSP запрещена групповой политикой" },
            { 0xC3E90004, "Встречено расширение (AcceptableTypes или Nonce), запрещенное групповой политикой" },
            { 0xC3E90010, "Подписанные OCSP-запросы запрещены политикой" },
            { 0xC3E90011, "Неподписанные OCSP-запросы запрещены политикой" },
            { 0xC3E90020, "Поля \"Nonce\" OCSP-запроса и ответа не совпадают" },
            { 0xC3E90021, "Не задан адрес службы OCSP" },
            { 0xC3E90022, "OCSP-ответ просрочен по значению поля \"ProducedAt\" или \"NextUpdate\"" },
            { 0xC3E90023, "Значение поля \"ThisUpdate\" OCSP-ответа просрочено" },
            { 0xC3E90024, "Значение поля \"NextUpdate\" OCSP-ответа меньше значения \"ThisUpdate\"" },
            { 0xC3E90025, "В OCSP-ответе не найден запрашиваемый статус сертификата" },
            { 0xC3E90026, "Сертификат отозван" },
            { 0xC3E90027, "Статус сертификат не известен" },
            { 0xC3E90028, "Получен OCSP-ответ с ошибкой" },
            { 0xC3E90029, "Полученный OCSP-ответ содержит неизвестное критическое расширение" },
            { 0xC3E90030, "Время Службы OCSP рассинхронизировано со Службой штампов времени" },
            { 0xC3E90040, "Истекла лицензия на OCSP клиент" }
        };
        /// <summary>
        /// Chooses a message source from bits 16–28 of the code. Example: 0xC3E80000 &gt;&gt; 16 is
        /// 0xC3E8, which masked with 0x1fff gives 0x3E8, or 1000, so the TSP table is tried.
        /// </summary>
        static private string FormatCadesException(int errorCode)
        {
            int facilityCode = (errorCode >> 16) & 0x1fff;
            switch (facilityCode)
            {
                case 1000:
                    // The cast back to uint restores the code's bit pattern for the lookup.
                    if (TspErrCodeDescriptions.TryGetValue((uint)errorCode, out var tspErrDesc))
                    {
                        return string.Format(Resources.ErrMsgTSPClientError, tspErrDesc, errorCode);
                    }
                    break;
                case 1001:
                    if (OcspErrCodeDescriptions.TryGetValue((uint)errorCode, out var ocspErrDesc))
                    {
                        return string.Format(Resources.ErrMsgOCSPClientError, ocspErrDesc, errorCode);
                    }
                    break;
                case 7:
                    // Only the low 16 bits are looked up in winhttp.dll's message table.
                    if (CommonUtil.GetSystemMessage(errorCode & 0xffff, "winhttp.dll", out var winHttpErrDesc))
                        return string.Format(Resources.ErrMsgWinHTTP, winHttpErrDesc, errorCode);
                    break;
                // Any other facility is formatted here directly and never reaches the
                // Win32Exception fallback.
                default:
                    var cadesErrDesc = ErrorFormatting.GetMessage(errorCode);
                    return string.Format(Resources.ErrMsgCAdESError, cadesErrDesc, errorCode);
            }

            // Reached when a known facility has no table entry or the winhttp message lookup
            // fails.
            Win32Exception win32Exception = new(errorCode);
            return string.Format(Resources.ErrMsgCAdESError, win32Exception.Message, win32Exception.NativeErrorCode);
        }
    }
}
