/*
 * Logging hooks for signature enhancement: paired begin and end calls mark decoding, parameter
 * setup, enhancement and retrieval of the new expiration date, alongside reports of TSP and OCSP
 * URL settings and errors. It also exposes the underlying typed logger.
 */
using Archive.Cryptography.Logging;
using Archive.Logger;
using Microsoft.Extensions.Logging;

namespace Archive.Cryptography.SignatureEnhance.Loggers;

#pragma warning disable CA1305

#pragma warning disable SA1502

public interface ISignatureEnhancerLogger : ICryptographyLogger, IBaseLogger
{
    ILogger<SignatureEnhancer> InnerLogger { get; }

    void DebugProcessingBegin();

    void DebugProcessEnd();

    void DebugSignatureDecodeBegin();

    void DebugSignatureDecodeEnd();

    void DebugParameterSetupBegin();

    void DebugParameterSetupEnd();

    void DebugParameterMemoryAllocation();

    void DebugParameterEnableCadesUseOcspAuthorizedPolicy();

    void DebugEnhancementBegin();

    void DebugEnhancementEnd();

    void DebugGetNewEnhancedSignature();

    void DebugGetNewExpirationDateBegin();

    void DebugGetNewExpirationDateEnd(DateTime newExpires);

    void DebugSettingTspUrl(string tspUrl);

    void DebugSettingAdditionalOcspUrl(string ocspUrl);

    /// <summary>
    /// Receives a numeric error code together with its message text.
    /// </summary>
    void ErrorEnhancement(int errorCode, string errorMessage);

    void ErrorNewTimestampNotFound();

    void ErrorNewTimestampExtraction(Exception exception, string errorMessage);
}
