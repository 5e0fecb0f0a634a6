/*
 * Defines the structured log events for the signature enhancement workflow as one logger class.
 * The generated partial methods and the two hand-written scopes all write through the logger
 * injected for SignatureEnhancementManager. The events come mostly in Begin/End pairs that bracket
 * stages: reserving containers, processing a container, retrieving and enhancing signatures,
 * extracting the issuer CN, choosing OCSP services, database updates, notifications, plugin
 * dispatch and error handling. Container and signature scopes can wrap these stages so that each
 * entry carries the ids. Two overloads turn service lists into JSON only when Debug logging is
 * enabled.
 */
using static Archive.Enums.DocumentEnums;
using Archive.Cryptography.Logging;
using Microsoft.Extensions.Logging;
using Archive.Cryptography.SignatureEnhance;
using Archive.BE.Signature;
using System.Text.Json;

namespace Archive.BL.DocumentLogic.Loggers;

public partial class SignatureEnhancementManagerLogger : CryptographyLogger<SignatureEnhancementManager>, ISignatureEnhancementManagerLogger
{
    /// <summary>
    /// The generated logging methods need an ILogger field in this class to write to, and this
    /// field supplies it. The scope helpers and the IsEnabled checks below use the same field.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// The same logger instance goes to the CryptographyLogger base and to _logger, so every entry
    /// from this class uses the SignatureEnhancementManager category.
    /// </summary>
    public SignatureEnhancementManagerLogger(ILogger<SignatureEnhancementManager> logger) : base(logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// DefineScope parses the scope template once and returns a delegate taking the logger and the
    /// id. Holding it in a static field means every instance reuses one parsed template instead of
    /// parsing it again per call.
    /// </summary>
    private static Func<ILogger, Guid, IDisposable?> s_containerScope = LoggerMessage.DefineScope<Guid>(
        "Контейнер {@containerId}");

    /// <summary>
    /// Returns the scope handle. Entries logged before the caller disposes it carry containerId as
    /// scope state, in providers that include scopes. Disposing it ends the scope.
    /// </summary>
    public IDisposable ContainerScope(Guid containerId)
    {
        return s_containerScope(_logger, containerId);
    }

    /// <summary>
    /// This is a second scope template, keyed by the numeric signature id rather than a Guid. It is
    /// built once for the type, like the container scope.
    /// </summary>
    private static Func<ILogger, long, IDisposable?> s_signatureScope = LoggerMessage.DefineScope<long>(
        "Подпись {signatureId}");

    /// <summary>
    /// If this scope is opened inside a ContainerScope and neither has been disposed, entries carry
    /// both the container id and the signature id. Dispose the handles in reverse order of opening.
    /// </summary>
    public IDisposable SignatureScope(long signatureId)
    {
        return s_signatureScope(_logger, signatureId);
    }

    /// <summary>
    /// SkipEnabledCheck = true makes the generated body call the logger without testing IsEnabled
    /// first, so level filtering is left to the logger itself. Parameterless messages like this one
    /// build no arguments, so skipping the test costs little.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugAllProcessingBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало обработки контейнеров.")]
    public partial void DebugAllProcessingBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugAllProcessingEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Обработка контейнеров завершена.")]
    public partial void DebugAllProcessingEnd();

    /// <summary>
    /// Begin logs the requested amount. End takes the amount and the id list as separate arguments,
    /// so its message shows whatever amount the caller passes, not a count taken from the list.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugContainersReserveBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало резервирования {amount} контейнеров.")]
    public partial void DebugContainersReserveBegin(int amount);

    /// <summary>
    /// The formatted message text renders the list by joining its items, so a large reservation
    /// produces a correspondingly long line.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugContainersReserveEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Зарезервировано {amount} контейнеров: {@containerIds}.")]
    public partial void DebugContainersReserveEnd(int amount, List<Guid> containerIds);

    [LoggerMessage(EventId = LoggerEventId.DebugContainersProcessingBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало обработки зарезервированных контейнеров.")]
    public partial void DebugContainersProcessingBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugContainersProcessingEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Обработка зарезервированных контейнеров завершена.")]
    public partial void DebugContainersProcessingEnd();

    /// <summary>
    /// These Begin/End pairs carry no data. The container they refer to is known only from an
    /// enclosing ContainerScope, if one is open.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugContainerDbUpdateBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало обновления контейнера в базе данных.")]
    public partial void DebugContainerDbUpdateBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugContainerDbUpdateEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Обновление контейнера в базе данных завершено.")]
    public partial void DebugContainerDbUpdateEnd();

    /// <summary>
    /// The container id is a message argument here as well as in ContainerScope, so it appears in
    /// the text even when scopes are not captured.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugContainerProcessBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало обработки контейнера с идентификатором {@containerId}.")]
    public partial void DebugContainerProcessBegin(Guid containerId);

    [LoggerMessage(EventId = LoggerEventId.DebugContainerProcessEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Обработка контейнера завершена.")]
    public partial void DebugContainerProcessEnd();

    /// <summary>
    /// Only the target status is logged. An enum argument is rendered by its name in the message
    /// text.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugContainerDbStatusUpdateBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало изменения статуса контейнера на {newStatus}.")]
    public partial void DebugContainerDbStatusUpdateBegin(ContainerStatus newStatus);

    [LoggerMessage(EventId = LoggerEventId.DebugContainerDbStatusUpdateEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Изменение статуса контейнера завершено.")]
    public partial void DebugContainerDbStatusUpdateEnd();

    [LoggerMessage(EventId = LoggerEventId.DebugContainerDbAddHistoryBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало добавления записи истории в контейнер.")]
    public partial void DebugContainerDbAddHistoryBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugContainerDbAddHistoryEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Добавление записи истории в контейнер завершено.")]
    public partial void DebugContainerDbAddHistoryEnd();

    /// <summary>
    /// The "if configured" wording marks a step that may do nothing. DebugNotifyNoAddress further
    /// down reports that case.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugContainerNotifyBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало отправки уведомления о результате усовершенствования (если настроено).")]
    public partial void DebugContainerNotifyBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugContainerDbUpdateSignatureBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало обновления подписей контейнера в базе данных.")]
    public partial void DebugContainerDbUpdateSignatureBegin();

    /// <summary>
    /// The order in which methods are declared here does not limit the order in which callers may
    /// log them. Each method is an independent event.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugContainerDbUpdateSignatureEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Обновления подписей контейнера в базе данных завершено.")]
    public partial void DebugContainerDbUpdateSignatureEnd();    

    [LoggerMessage(EventId = LoggerEventId.DebugContainerNotifyEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Отправка уведомления о результате усовершенствования завершена (если настроено).")]
    public partial void DebugContainerNotifyEnd();
    
    [LoggerMessage(EventId = LoggerEventId.DebugContainerSendToPluginBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало отправки контейнера в плагин (если настроено).")]
    public partial void DebugContainerSendToPluginBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugContainerSendToPluginEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Отправка контейнера в плагин завершена (если настроено).")]
    public partial void DebugContainerSendToPluginEnd();

    /// <summary>
    /// This is the general error branch and logs only a message string. The verification branch
    /// below also carries a numeric code.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugContainerErrorProcessBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало обработки ошибки. Ошибка: {errorMessage}")]
    public partial void DebugContainerErrorProcessBegin(string errorMessage);

    [LoggerMessage(EventId = LoggerEventId.DebugContainerErrorProcessEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Обработка ошибки завершена.")]
    public partial void DebugContainerErrorProcessEnd();

    /// <summary>
    /// errorCode is an unsigned value and appears in the text as a plain decimal number.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugContainerVerificationErrorProcessBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало обработки ошибки проверки подписи. Код ошибки: {errorCode}. Сообщение: {errorMessage}")]
    public partial void DebugContainerVerificationErrorProcessBegin(uint errorCode, string errorMessage);

    [LoggerMessage(EventId = LoggerEventId.DebugContainerVerificationErrorProcessEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Обработка ошибки проверки подписи завершена.")]
    public partial void DebugContainerVerificationErrorProcessEnd();

    /// <summary>
    /// This Begin/End pair brackets handling of a processing failure rather than a verification
    /// failure, and carries only the message.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugContainerProcessingErrorProcessBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало обработки ошибки обработки подписи. Сообщение: {errorMessage}")]
    public partial void DebugContainerProcessingErrorProcessBegin(string errorMessage);

    [LoggerMessage(EventId = LoggerEventId.DebugContainerProcessingErrorProcessEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Обработка ошибки обработки подписи завершена.")]
    public partial void DebugContainerProcessingErrorProcessEnd();

    [LoggerMessage(EventId = LoggerEventId.DebugSignaturesRetrieveBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало получения подписей из контейнера.")]
    public partial void DebugSignaturesRetrieveBegin();

    /// <summary>
    /// Reports how many signatures were retrieved from the container. Zero is a valid value and
    /// still logs.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugSignaturesRetrieveEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Получено {amount} подписей из контейнера.")]
    public partial void DebugSignaturesRetrieveEnd(int amount);

    [LoggerMessage(EventId = LoggerEventId.DebugSignaturesEnhanceBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало усовершенствования извлечённых подписей.")]
    public partial void DebugSignaturesEnhanceBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugSignaturesEnhanceEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Усовершенствование извлечённых подписей завершено.")]
    public partial void DebugSignaturesEnhanceEnd();

    /// <summary>
    /// Takes the same long id that SignatureScope uses, so the signature is identifiable in the
    /// text even without scopes.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugSignatureProcessBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало обработки подписи с идентификатором {signatureId}.")]
    public partial void DebugSignatureProcessBegin(long signatureId);

    [LoggerMessage(EventId = LoggerEventId.DebugSignatureProcessEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Обработка подписи завершена.")]
    public partial void DebugSignatureProcessEnd();

    [LoggerMessage(EventId = LoggerEventId.DebugSignatureEnhanceBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало усовершенствования подписи.")]
    public partial void DebugSignatureEnhanceBegin();

    /// <summary>
    /// Logs the expiry of the new archive timestamp, formatted by DateTime's default string
    /// conversion.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugSignatureEnhanceEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Усовершенствование подписи завершено. Дата истечения нового архивного штампа: {@newExpires}.")]
    public partial void DebugSignatureEnhanceEnd(DateTime newExpires);

    /// <summary>
    /// The outer extract pair can wrap three inner pairs: signer, issuer DN and issuer CN. Only the
    /// outer End carries the extracted CN value.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugIssuerCnExtractBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало извлечения CN издателя из сертификата подписанта.")]
    public partial void DebugIssuerCnExtractBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugIssuerCnExtractEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "CN издателя извлечён: {issuerCn}.")]
    public partial void DebugIssuerCnExtractEnd(string issuerCn);

    [LoggerMessage(EventId = LoggerEventId.DebugIssuerCnExtractSignerBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало извлечения подписанта из подписи.")]
    public partial void DebugIssuerCnExtractSignerBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugIssuerCnExtractSignerEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Подписант извлечён.")]
    public partial void DebugIssuerCnExtractSignerEnd();

    [LoggerMessage(EventId = LoggerEventId.DebugIssuerCnExtractIssuerDnBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало извлечения DN издателя из сертификата подписанта.")]
    public partial void DebugIssuerCnExtractIssuerDnBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugIssuerCnExtractIssuerDnEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "DN издателя извлечён.")]
    public partial void DebugIssuerCnExtractIssuerDnEnd();

    [LoggerMessage(EventId = LoggerEventId.DebugIssuerCnExtractIssuerCnBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало извлечения CN издателя из DN издателя.")]
    public partial void DebugIssuerCnExtractIssuerCnBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugIssuerCnExtractIssuerCnEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "CN издателя извлечён.")]
    public partial void DebugIssuerCnExtractIssuerCnEnd();

    [LoggerMessage(EventId = LoggerEventId.DebugAdditionalOcspServicesRetrieveBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало получения дополнительных адресов OCSP.")]
    public partial void DebugAdditionalOcspServicesRetrieveBegin();

    /// <summary>
    /// The generated variant takes text that has already been built. It is normally reached through
    /// the list overload below.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugAdditionalOcspServicesRetrieveEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Дополнительные адреса OCSP получены: {services}.")]
    public partial void DebugAdditionalOcspServicesRetrieveEnd(string services);
    
    /// <summary>
    /// Serializes the service list to JSON before logging, using JsonOptions for the output shape.
    /// The generated variant skips its own enabled check, so this test is what stops the work. For
    /// example, with the minimum level at Information, IsEnabled(Debug) is false, nothing is
    /// serialized and no entry is written.
    /// </summary>
    public void DebugAdditionalOcspServicesRetrieveEnd(List<AdditionalService> services)
    {
        // The check has to come before serialization, because arguments are evaluated before any
        // call. Without it, the JSON would be built even when the entry is later discarded.
        if (_logger.IsEnabled(LogLevel.Debug))
        {
            // Passing a string selects the generated partial overload, not this list overload, so
            // the call does not recurse.
            DebugAdditionalOcspServicesRetrieveEnd(JsonSerializer.Serialize(services, JsonOptions));
        }
    }

    [LoggerMessage(EventId = LoggerEventId.DebugAdditionalOcspServicesMatchBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало выбора дополнительных адресов OCSP для усовершенствования.")]
    public partial void DebugAdditionalOcspServicesMatchBegin();

    /// <summary>
    /// This message names OCSP/TSP services, and its parameter is the JSON text of the selected
    /// services.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugAdditionalOcspServicesMatchEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Выбранные дополнительные адреса служб OCSP/TSP: {matchedServices}.")]
    public partial void DebugAdditionalOcspServicesMatchEnd(string matchedServices);
    
    /// <summary>
    /// Takes an array of AdditionalServices, a different type from the
    /// List&lt;AdditionalService&gt; used by the retrieve overload. It applies the same Debug gate
    /// before serializing.
    /// </summary>
    public void DebugAdditionalOcspServicesMatchEnd(AdditionalServices[] matchedServices)
    {
        if (_logger.IsEnabled(LogLevel.Debug))
        {
            // The string argument again binds to the generated overload, so the JSON is produced
            // at most once per call.
            DebugAdditionalOcspServicesMatchEnd(JsonSerializer.Serialize(matchedServices, JsonOptions));
        }
    }

    /// <summary>
    /// These notification events can nest inside the container-level notify pair above. The inner
    /// steps are getting the address and enqueuing.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugNotifyBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало отправки уведомления в очередь.")]
    public partial void DebugNotifyBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugNotifyEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Уведомление отправлено в очередь.")]
    public partial void DebugNotifyEnd();

    [LoggerMessage(EventId = LoggerEventId.DebugNotifyGetNotificationAddressBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало получения адреса для отправки уведомлений.")]
    public partial void DebugNotifyGetNotificationAddressBegin();

    /// <summary>
    /// The address is written verbatim into the message text.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugNotifyGetNotificationAddressEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Адрес для отправки уведомлений получен: {address}.")]
    public partial void DebugNotifyGetNotificationAddressEnd(string address);

    [LoggerMessage(EventId = LoggerEventId.DebugNotifyEnqueueNotificationBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало отправки уведомления в очередь уведомлений.")]
    public partial void DebugNotifyEnqueueNotificationBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugNotifyEnqueueNotificationEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Уведомление отправлено в очередь.")]
    public partial void DebugNotifyEnqueueNotificationEnd();

    /// <summary>
    /// This event is logged instead of the enqueue pair when no address is set. No
    /// Information-level success entry follows it.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugNotifyNoAddress, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Адрес для отправки уведомлений не указан, поэтому уведомление отправлено не будет.")]
    public partial void DebugNotifyNoAddress();

    /// <summary>
    /// The plugin dispatch events nest in the same way: building the message, then sending it to
    /// the queue.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugSendToPluginBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало отправки контейнера в очередь на обработку плагином.")]
    public partial void DebugSendToPluginBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugSendToPluginEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Контейнер отправлен в очередь на обработку плагином.")]
    public partial void DebugSendToPluginEnd();

    [LoggerMessage(EventId = LoggerEventId.DebugSendToPluginCreateMessageBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало формирования сообщения для отправки в плагин.")]
    public partial void DebugSendToPluginCreateMessageBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugSendToPluginCreateMessageEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Сообщение для отправки в плагин сформировано.")]
    public partial void DebugSendToPluginCreateMessageEnd();

    [LoggerMessage(EventId = LoggerEventId.DebugSendToPluginSendBegin, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Начало отправки сформированного сообщения в очередь на обработку плагинами.")]
    public partial void DebugSendToPluginSendBegin();

    [LoggerMessage(EventId = LoggerEventId.DebugSendToPluginSendEnd, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Сообщение отправлено в очередь.")]
    public partial void DebugSendToPluginSendEnd();

    /// <summary>
    /// This reports that no active plugins were found. The message does not say whether sending
    /// stops.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.DebugSendToPluginNoPluginsFound, Level = LogLevel.Debug, SkipEnabledCheck = true, Message = "Активные плагины не найдены.")]
    public partial void DebugSendToPluginNoPluginsFound();

    /// <summary>
    /// These success events are at Information level, so they are still written when the minimum
    /// level hides the Debug stage events.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.InformationNotifySuccess, Level = LogLevel.Information, SkipEnabledCheck = true, Message = "Уведомление успешно отправлено в очередь уведомлений.")]
    public partial void InformationNotifySuccess();

    [LoggerMessage(EventId = LoggerEventId.InformationSendToPluginSuccess, Level = LogLevel.Information, SkipEnabledCheck = true, Message = "Контейнер успешно отправлен в очередь на обработку плагином.")]
    public partial void InformationSendToPluginSuccess();

    [LoggerMessage(EventId = LoggerEventId.InformationSignatureEnhanceSuccess, Level = LogLevel.Information, SkipEnabledCheck = true, Message = "Подпись успешно усовершенствована.")]
    public partial void InformationSignatureEnhanceSuccess();

    /// <summary>
    /// The generator treats the first Exception parameter as the entry's exception rather than a
    /// placeholder. The other parameters fill the template by name.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.ErrorSignatureVerification, Level = LogLevel.Error, SkipEnabledCheck = true, Message = "Ошибка при усовершенствовании подписи {signatureId}. {description}. Код ошибки: {errorCode}. Сообщение: {errorMessage}")]
    public partial void ErrorSignatureVerification(Exception exception, long signatureId, string description, uint errorCode, string errorMessage);

    /// <summary>
    /// This overload includes the signature id in the text. The one below has no signature id.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.ErrorSignatureProcessing, Level = LogLevel.Error, SkipEnabledCheck = true, Message = "Ошибка при усовершенствовании подписи {signatureId}. {description}. Сообщение: {errorMessage}")]
    public partial void ErrorSignatureProcessing(Exception exception, long signatureId, string description, string errorMessage);

    /// <summary>
    /// Same template without signatureId. Its event id is written as a numeric literal rather than
    /// a LoggerEventId member, and it stays so.
    /// </summary>
    [LoggerMessage(EventId = 16386, Level = LogLevel.Error, SkipEnabledCheck = true, Message = "Ошибка при усовершенствовании подписи. {description}. Сообщение: {errorMessage}")]
    public partial void ErrorSignatureProcessing(Exception exception, string description, string errorMessage);

    /// <summary>
    /// Passes the exception through to the logger and also writes its message string into the text,
    /// so both appear in the entry.
    /// </summary>
    [LoggerMessage(EventId = LoggerEventId.ErrorSendToPluginQueue, Level = LogLevel.Error, SkipEnabledCheck = true, Message = "Ошибка при отправке контейнера в очередь на обработку плагином. Сообщение: {errorMessage}")]
    public partial void ErrorSendToPluginQueue(Exception exception, string errorMessage);
}
