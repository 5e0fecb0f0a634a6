/*
 * Turns callback-processing events into structured log entries through an injected ILogger whose
 * category is the CallbackManager type. The scope methods call static delegates built once with
 * LoggerMessage.DefineScope, so a caller can nest container, plugin and event scopes that wrap
 * every entry logged until each returned handle is disposed. The LoggerMessage source generator
 * fills in the partial Debug and Error methods, which write through the same _logger field; debug
 * steps use event ids from 4096 and errors from 16384.
 */
namespace NortaVio.Archive.Consumer.Service.Models.Loggers
{
    using System.Text.Json;
    using global::Archive.Enums;
    using Microsoft.Extensions.Logging;
    public partial class CallbackManagerLogger : ICallbackManagerLogger
    {
        /// <summary>
        /// The source generator for the instance partial methods below finds its logger by looking
        /// for a single ILogger field in the class, so this field must stay the only one.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Taking ILogger&lt;CallbackManager&gt; gives every entry the category name of that type,
        /// not of this class.
        /// </summary>
        public CallbackManagerLogger(ILogger<CallbackManager> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The returned handle must be disposed, usually in a using block, to close the scope;
        /// until then the id is attached as the containerId property of each entry.
        /// </summary>
        public IDisposable BeginDocumentCallbackContainerScope(Guid containerId) =>
            s_documentCallbackContainerScope(_logger, containerId);

        public IDisposable BeginDocumentCallbackPluginScope(string pluginName) =>
            s_documentCallbackPluginScope(_logger, pluginName);

        public IDisposable BeginDocumentCallbackScope(Guid documentCallbackEventId) =>
            s_documentCallbackScope(_logger, documentCallbackEventId);

        public IDisposable BeginNotificationCallbackScope(Guid containerId, DocumentEnums.ContainerStatus newStatus)
        {
            return null;
        }
        public IDisposable BeginSignatureCallbackContainerScope(Guid containerId)
        {
            return null;
        }
        public IDisposable BeginSignatureCallbackPluginScope(string pluginName)
        {
            return null;
        }

        /// <summary>
        /// Static so each template is parsed once and shared by every instance and call.
        /// </summary>
        private static readonly Func<ILogger, Guid, IDisposable> s_documentCallbackContainerScope =
            LoggerMessage.DefineScope<Guid>("Контейнер {containerId}");

        private static readonly Func<ILogger, string, IDisposable> s_documentCallbackPluginScope =
            LoggerMessage.DefineScope<string>("Плагин {pluginName}");

        private static readonly Func<ILogger, Guid, IDisposable> s_documentCallbackScope =
            LoggerMessage.DefineScope<Guid>("Событие {documentCallbackEventId}");

        /// <summary>
        /// Placeholders are matched to parameters by name, so the paylaodSize spelling must stay
        /// identical in both places or the generator reports a mismatch; the generated body checks
        /// IsEnabled first, so nothing is formatted when Debug is off.
        /// </summary>
        [LoggerMessage(
            EventId = 4096,
            Level = LogLevel.Debug,
            Message = "Получено сообщение. Размер: {paylaodSize}.")]
        public partial void DebugDocumentMessageRecieved(int paylaodSize);

        [LoggerMessage(
            EventId = 4097,
            Level = LogLevel.Debug,
            Message = "Начало обработки полученного сообщения.")]
        public partial void DebugDocumentBegin();

        [LoggerMessage(
            EventId = 4098,
            Level = LogLevel.Debug,
            Message = "Обработка сообщения завершена.")]
        public partial void DebugDocumentEnd();

        [LoggerMessage(
            EventId = 4099,
            Level = LogLevel.Debug,
            Message = "Начало настройки служб.")]
        public partial void DebugDocumentServiceSetupBegin();

        [LoggerMessage(
            EventId = 4100,
            Level = LogLevel.Debug,
            Message = "Службы настроены.")]
        public partial void DebugDocumentServiceSetupEnd();

        [LoggerMessage(
            EventId = 4101,
            Level = LogLevel.Debug,
            Message = "Начало десериализации сообщения.")]
        public partial void DebugDocumentMessageDeserializationBegin();

        [LoggerMessage(
            EventId = 4102,
            Level = LogLevel.Debug,
            Message = "Сообщение десериализовано. Идентификатор контейнера: {containerId}. Имя используемого плагина (может быть null): {pluginName}. " +
            "Размер подписанного документа: {documentSize}.")]
        public partial void DebugDocumentMessageDeserializationEnd(Guid containerId, string pluginName, int documentSize);

        [LoggerMessage(
            EventId = 4103,
            Level = LogLevel.Debug,
            Message = "Начало подписанного документа.")]
        public partial void DebugDocumentProcessBegin();

        [LoggerMessage(
            EventId = 4104,
            Level = LogLevel.Debug,
            Message = "Обработка подписанного документа завершена.")]
        public partial void DebugDocumentProcessEnd();

        /// <summary>
        /// A parameter of an Exception type is attached to the entry as its exception instead of
        /// filling a placeholder, so only errorMessage appears in the text; the parameterless
        /// overload below logs under its own event id.
        /// </summary>
        [LoggerMessage(
            EventId = 16384,
            Level = LogLevel.Error,
            Message = "Ошибка десериализации полученного сообщения. Подробности: {errorMessage}")]
        public partial void ErrorDocumentDeserialization(JsonException exception, string errorMessage);

        [LoggerMessage(
            EventId = 16385,
            Level = LogLevel.Error,
            Message = "Неизвестная ошибка десериализации полученного сообщения.")]
        public partial void ErrorDocumentDeserialization();

        [LoggerMessage(
            EventId = 16386,
            Level = LogLevel.Error,
            Message = "Ошибка настройки служб.")]
        public partial void ErrorDocumentServiceSetup();

        /// <summary>
        /// The generator recognizes exceptio as the exception by its type, not its name.
        /// </summary>
        [LoggerMessage(
            EventId = 16387,
            Level = LogLevel.Error,
            Message = "Ошибка обработки сообщения. Подробности: {errorMessage}")]
        public partial void ErrorDocumentGeneric(Exception exceptio, string errorMessage);
    }
}
