/*
 * The SignatureEnhancer's logger: the P/Invoke and base entries come from CryptographyLogger, the
 * enhancement steps below are source-generated from their LoggerMessage attributes.
 */
using Archive.Cryptography.Logging;
using Microsoft.Extensions.Logging;

namespace Archive.Cryptography.SignatureEnhance.Loggers;

public partial class SignatureEnhancerLogger : CryptographyLogger<SignatureEnhancer>, ISignatureEnhancerLogger
{
    /// <summary>
    /// The source-generated LoggerMessage methods below write through this field.
    /// </summary>
    private readonly ILogger<SignatureEnhancer> _logger;

    public SignatureEnhancerLogger(ILogger<SignatureEnhancer> logger) : base(logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Returns the same instance given to the constructor, for callers that need the plain typed
    /// logger.
    /// </summary>
    public ILogger<SignatureEnhancer> InnerLogger => _logger;

    /// <summary>
    /// The Debug ids run from 4100. Each Begin id is followed by its End id: 4100/4101, 4102/4103,
    /// 4104/4105, 4108/4109 and 4111/4112.
    /// </summary>
    [LoggerMessage(EventId = 4100, Level = LogLevel.Debug, Message = "Начало обработки подписи.")]
    public partial void DebugProcessingBegin();

    [LoggerMessage(EventId = 4101, Level = LogLevel.Debug, Message = "Обработка подписи завершена.")]
    public partial void DebugProcessEnd();

    [LoggerMessage(EventId = 4102, Level = LogLevel.Debug, Message = "Начало декодирования подписи.")]
    public partial void DebugSignatureDecodeBegin();

    [LoggerMessage(EventId = 4103, Level = LogLevel.Debug, Message = "Декодирование подписи завершено.")]
    public partial void DebugSignatureDecodeEnd();

    [LoggerMessage(EventId = 4104, Level = LogLevel.Debug, Message = "Начало подготовки параметров усовершенствования.")]
    public partial void DebugParameterSetupBegin();

    [LoggerMessage(EventId = 4105, Level = LogLevel.Debug, Message = "Подготовка параметров усовершенствования завершена.")]
    public partial void DebugParameterSetupEnd();

    /// <summary>
    /// Takes no arguments, so the entry marks the step but not the size allocated.
    /// </summary>
    [LoggerMessage(EventId = 4106, Level = LogLevel.Debug, Message = "Выделение памяти под параметры усовершенствования.")]
    public partial void DebugParameterMemoryAllocation();

    [LoggerMessage(EventId = 4107, Level = LogLevel.Debug, Message = "Включен режим CADES_USE_OCSP_AUTHORIZED_POLICY.")]
    public partial void DebugParameterEnableCadesUseOcspAuthorizedPolicy();

    [LoggerMessage(EventId = 4108, Level = LogLevel.Debug, Message = "Начало усовершенствования подписи.")]
    public partial void DebugEnhancementBegin();

    [LoggerMessage(EventId = 4109, Level = LogLevel.Debug, Message = "Усовершенствование подписи завершено.")]
    public partial void DebugEnhancementEnd();

    [LoggerMessage(EventId = 4110, Level = LogLevel.Debug, Message = "Получение усовершенствованной подписи.")]
    public partial void DebugGetNewEnhancedSignature();

    [LoggerMessage(EventId = 4111, Level = LogLevel.Debug, Message = "Начало получения нового срока действия подписи.")]
    public partial void DebugGetNewExpirationDateBegin();

    /// <summary>
    /// The newExpires placeholder becomes a structured property of that name, holding the DateTime
    /// as passed.
    /// </summary>
    [LoggerMessage(EventId = 4112, Level = LogLevel.Debug, Message = "Новый срок действия подписи: {newExpires}.")]
    public partial void DebugGetNewExpirationDateEnd(DateTime newExpires);

    /// <summary>
    /// tspUrl here and ocspUrl below are logged as structured properties, so the configured
    /// addresses appear in Debug output.
    /// </summary>
    [LoggerMessage(EventId = 4113, Level = LogLevel.Debug, Message = "Адрес службы штампов времени: {tspUrl}.")]
    public partial void DebugSettingTspUrl(string tspUrl);

    [LoggerMessage(EventId = 4114, Level = LogLevel.Debug, Message = "Дополнительный адрес службы OCSP: {ocspUrl}.")]
    public partial void DebugSettingAdditionalOcspUrl(string ocspUrl);

    /// <summary>
    /// The Error ids start at 16390, a range apart from the Debug ids. errorMessage follows the
    /// code in the same line.
    /// </summary>
    [LoggerMessage(EventId = 16390, Level = LogLevel.Error, Message = "Ошибка усовершенствования подписи. Код ошибки: {errorCode}. {errorMessage}")]
    public partial void ErrorEnhancement(int errorCode, string errorMessage);

    [LoggerMessage(EventId = 16391, Level = LogLevel.Error, Message = "В усовершенствованной подписи не найден новый штамп времени.")]
    public partial void ErrorNewTimestampNotFound();

    /// <summary>
    /// The generator treats the Exception parameter, by its type, as the entry's exception, so it
    /// needs no placeholder in the message.
    /// </summary>
    [LoggerMessage(EventId = 16392, Level = LogLevel.Error, Message = "Ошибка извлечения нового штампа времени: {errorMessage}")]
    public partial void ErrorNewTimestampExtraction(Exception exception, string errorMessage);
}
