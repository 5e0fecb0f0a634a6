/*
 * Structured logging contract for signature enhancement runs, built on the cryptography and base
 * loggers. Container and signature scopes return disposables that bound the messages logged for
 * that item. Most members come in Begin/End pairs that trace nested stages: reserving containers,
 * processing them, their database updates, notifications and plugin sends, and, for signatures,
 * retrieval, enhancement, issuer CN extraction and matching against additional OCSP services.
 * Information members report successes. Error members carry the exception with ids, codes and
 * messages.
 */
using Archive.BE.Signature;
using Archive.Cryptography.Logging;
using Archive.Cryptography.SignatureEnhance;
using Archive.Enums;
using Archive.Logger;
using System;
using System.Collections.Generic;

namespace Archive.BL.DocumentLogic.Loggers;

public interface ISignatureEnhancementManagerLogger :
    ICryptographyLogger,
    IBaseLogger
{
    /// <summary>
    /// Each scope returns an IDisposable meant to be disposed when the work it covers ends, so
    /// messages logged meanwhile belong to that container or signature.
    /// </summary>
    IDisposable ContainerScope(Guid containerId);
    IDisposable SignatureScope(long signatureId);

    void DebugAllProcessingBegin();
    void DebugAllProcessingEnd();

    void DebugContainersReserveBegin(int amount);
    /// <summary>
    /// The End call takes both the requested amount and the list of container ids actually
    /// reserved.
    /// </summary>
    void DebugContainersReserveEnd(int amount, List<Guid> containerIds);

    void DebugContainersProcessingBegin();
    void DebugContainersProcessingEnd();

    void DebugContainerDbUpdateBegin();
    void DebugContainerDbUpdateEnd();

    void DebugContainerProcessBegin(Guid containerId);
    void DebugContainerProcessEnd();

    void DebugContainerDbStatusUpdateBegin(
        DocumentEnums.ContainerStatus newStatus);
    void DebugContainerDbStatusUpdateEnd();

    void DebugContainerDbAddHistoryBegin();
    void DebugContainerDbAddHistoryEnd();

    void DebugContainerDbUpdateSignatureBegin();
    void DebugContainerDbUpdateSignatureEnd();

    void DebugContainerNotifyBegin();
    void DebugContainerNotifyEnd();

    void DebugContainerSendToPluginBegin();
    void DebugContainerSendToPluginEnd();

    void DebugContainerErrorProcessBegin(
        string errorMessage);
    void DebugContainerErrorProcessEnd();

    /// <summary>
    /// Unlike the other error-processing pairs, the verification variant also carries a numeric
    /// error code as uint.
    /// </summary>
    void DebugContainerVerificationErrorProcessBegin(
        uint errorCode,
        string errorMessage);
    void DebugContainerVerificationErrorProcessEnd();

    void DebugContainerProcessingErrorProcessBegin(
        string errorMessage);
    void DebugContainerProcessingErrorProcessEnd();

    void DebugSignaturesRetrieveBegin();
    void DebugSignaturesRetrieveEnd(
        int amount);

    void DebugSignaturesEnhanceBegin();
    void DebugSignaturesEnhanceEnd();

    void DebugSignatureProcessBegin(
        long signatureId);
    void DebugSignatureProcessEnd();

    void DebugSignatureEnhanceBegin();
    /// <summary>
    /// The End call records the new expiry DateTime that the enhancement produced.
    /// </summary>
    void DebugSignatureEnhanceEnd(
        DateTime newExpires);

    void DebugIssuerCnExtractBegin();
    void DebugIssuerCnExtractEnd(
        string issuerCn);

    void DebugIssuerCnExtractSignerBegin();
    void DebugIssuerCnExtractSignerEnd();

    void DebugIssuerCnExtractIssuerDnBegin();
    void DebugIssuerCnExtractIssuerDnEnd();

    void DebugIssuerCnExtractIssuerCnBegin();
    void DebugIssuerCnExtractIssuerCnEnd();

    void DebugAdditionalOcspServicesRetrieveBegin();
    /// <summary>
    /// Two End overloads exist: one takes a preformatted string, and the next takes the raw list of
    /// AdditionalService.
    /// </summary>
    void DebugAdditionalOcspServicesRetrieveEnd(
        string services);
    void DebugAdditionalOcspServicesRetrieveEnd(
        List<AdditionalService> services);

    void DebugAdditionalOcspServicesMatchBegin();
    /// <summary>
    /// As with retrieval, one overload takes a string and the other the AdditionalServices array.
    /// </summary>
    void DebugAdditionalOcspServicesMatchEnd(
        string matchedServices);
    void DebugAdditionalOcspServicesMatchEnd(
        AdditionalServices[] matchedServices);

    void DebugNotifyBegin();
    void DebugNotifyEnd();

    void DebugNotifyGetNotificationAddressBegin();
    void DebugNotifyGetNotificationAddressEnd(
        string address);

    void DebugNotifyEnqueueNotificationBegin();
    void DebugNotifyEnqueueNotificationEnd();

    /// <summary>
    /// A single event with no Begin/End pair, for when no notification address is found.
    /// </summary>
    void DebugNotifyNoAddress();

    void DebugSendToPluginBegin();
    void DebugSendToPluginEnd();

    void DebugSendToPluginCreateMessageBegin();
    void DebugSendToPluginCreateMessageEnd();

    void DebugSendToPluginSendBegin();
    void DebugSendToPluginSendEnd();

    /// <summary>
    /// A single event for when no plugins are found to send to.
    /// </summary>
    void DebugSendToPluginNoPluginsFound();

    void InformationNotifySuccess();

    void InformationSendToPluginSuccess();

    void InformationSignatureEnhanceSuccess();

    /// <summary>
    /// Verification failures carry the signature id, a description, and both the error code and the
    /// message.
    /// </summary>
    void ErrorSignatureVerification(
        Exception exception,
        long signatureId,
        string description,
        uint errorCode,
        string errorMessage);

    void ErrorSignatureProcessing(
        Exception exception,
        long signatureId,
        string description,
        string errorMessage);

    /// <summary>
    /// This overload has no signature id, for processing errors not tied to one signature.
    /// </summary>
    void ErrorSignatureProcessing(
        Exception exception,
        string description,
        string errorMessage);

    void ErrorSendToPluginQueue(
        Exception exception,
        string errorMessage);
}
