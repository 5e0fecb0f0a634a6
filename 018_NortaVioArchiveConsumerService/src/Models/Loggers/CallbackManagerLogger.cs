using System;
using System.Text.Json;

using Archive.Enums;
using Archive.Logger;

using Microsoft.Extensions.Logging;

namespace NortaVio.Archive.Consumer.Service.Models.Loggers
{
    public partial class CallbackManagerLogger: BaseLogger<CallbackManagerLogger>, ICallbackManagerLogger
    {
        /// <summary>
        /// The base logger is given the same instance, so scopes and events from here and from the
        /// base class go to the same category.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// The logger comes from dependency injection as ILogger&lt;CallbackManagerLogger&gt;, so
        /// every message and scope here is filed under this class's category.
        /// </summary>
        public CallbackManagerLogger(ILogger<CallbackManagerLogger> logger): base(logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Метод создает область видимости для логгера для контейнера.
        /// </summary>
        /// <param name="containerId">Идентификатор контейнера для области видимости логгера.</param>
        /// <returns>
        /// IDisposable объект для использования в конструкции using.
        /// </returns>
    
        private static Func<ILogger, Guid, IDisposable> s_documentCallbackContainerScope =
                LoggerMessage.DefineScope<Guid>("Контейнер {containerId}");

        /// <summary>
        /// The delegate is built once per process by LoggerMessage.DefineScope and only formats the
        /// scope state on call. The scope returned lasts until disposed, so callers keep it in a
        /// using block around the container's work.
        /// </summary>
        public IDisposable? BeginDocumentCallbackContainerScope(Guid containerId) =>
            s_documentCallbackContainerScope(_logger, containerId);

        /// <summary>
        /// Метод создает область видимости для логгера для плагина.
        /// </summary>
        /// <param name="pluginName">Имя плагина для области видимости логгера.</param>
        /// <returns>
        /// IDisposable объект для использования в конструкции using.
        /// </returns>
    
        private static Func<ILogger, string, IDisposable> s_documentCallbackPluginScope =
                LoggerMessage.DefineScope<string>("Плагин {pluginName}");

        /// <summary>
        /// A null plugin name is passed on to the scope state as it stands. Disposing the returned
        /// object ends the plugin scope, and scopes opened inside it nest under it.
        /// </summary>
        public IDisposable? BeginDocumentCallbackPluginScope(string pluginName) =>
            s_documentCallbackPluginScope(_logger, pluginName);

        /// <summary>
        /// Метод создает область видимости для логгера.
        /// </summary>
        /// <param name="documentCallbackEventId">Идентификатор события для области видимости логгера.</param>
        /// <returns>
        /// IDisposable объект для использования в конструкции using.
        /// </returns>
    
        private static Func<ILogger, Guid, IDisposable> s_documentCallbackScope =
                LoggerMessage.DefineScope<Guid>("Событие {documentCallbackEventId}");

        /// <summary>
        /// This is meant to be the outer scope, so container and plugin scopes opened inside it
        /// carry the event identifier too. For example, event, then container, then plugin gives
        /// three nested scope entries on each message.
        /// </summary>
        public IDisposable? BeginDocumentCallbackScope(Guid documentCallbackEventId) =>
            s_documentCallbackScope(_logger, documentCallbackEventId);

        /// <summary>
        /// This always returns null, so no scope is opened. A using statement accepts null, so
        /// callers need no check, but their messages carry no container or status scope.
        /// </summary>
        public IDisposable? BeginNotificationCallbackScope(Guid containerId, DocumentEnums.ContainerStatus newStatus)
            => null;

        /// <summary>
        /// This always returns null, so no container scope is added to messages logged during
        /// signature callbacks.
        /// </summary>
        public IDisposable? BeginSignatureCallbackContainerScope(Guid containerId)
            => null;

        /// <summary>
        /// This always returns null, so no plugin scope is added to messages logged during
        /// signature callbacks.
        /// </summary>
        public IDisposable? BeginSignatureCallbackPluginScope(string pluginName)
            => null;

        /// <summary>
        /// Размер полученного сообщения.
        /// </summary>
        /// <param name="paylaodSize">Размер сообщения в байтах.</param>

        [LoggerMessage(
            EventId = 4096,
            Level = LogLevel.Debug,
            Message = "Получено сообщение. Размер: {paylaodSize}.")]
        public partial void DebugDocumentMessageRecieved(int paylaodSize);

        /// <summary>
        /// Начало обработки полученного сообщения.
        /// </summary>

        [LoggerMessage(
            EventId = 4097,
            Level = LogLevel.Debug,
            Message = "Начало обработки полученного сообщения.")]
        public partial void DebugDocumentBegin();

        /// <summary>
        /// Завершение обработки полученного сообщения.
        /// </summary>

        [LoggerMessage(
            EventId = 4098,
            Level = LogLevel.Debug,
            Message = "Обработка сообщения завершена.")]
        public partial void DebugDocumentEnd();

        /// <summary>
        /// Начало настройки служб.
        /// </summary>

        [LoggerMessage(
            EventId = 4099,
            Level = LogLevel.Debug,
            Message = "Начало настройки служб.")]
        public partial void DebugDocumentServiceSetupBegin();

        /// <summary>
        /// Завершение настройки служб.
        /// </summary>

        [LoggerMessage(
            EventId = 4100,
            Level = LogLevel.Debug,
            Message = "Службы настроены.")]
        public partial void DebugDocumentServiceSetupEnd();

        /// <summary>
        /// Начало десериализации полученного сообщения.
        /// </summary>

        [LoggerMessage(
            EventId = 4101,
            Level = LogLevel.Debug,
            Message = "Начало десериализации сообщения.")]
        public partial void DebugDocumentMessageDeserializationBegin();

        /// <summary>
        /// Завершение десериализации полученного сообщения.
        /// </summary>
        /// <param name="containerId">Идентификатор контейнера получателя сообщения в полученном сообщении.</param>
        /// <param name="pluginName">Имя плагина-расширения в полученном сообщении.</param>
        /// <param name="documentSize">Размер подписанного документа в полученном сообщении.</param>

        [LoggerMessage(
            EventId = 4102,
            Level = LogLevel.Debug,
            Message = "Сообщение десериализовано. Идентификатор контейнера: {containerId}. Имя используемого плагина (может быть null): {pluginName}. Размер подписанного документа: {documentSize}.")]
        public partial void DebugDocumentMessageDeserializationEnd(
            Guid containerId, string pluginName, int documentSize);

        /// <summary>
        /// Начало обработки подписанного документа.
        /// </summary>

        [LoggerMessage(
            EventId = 4103,
            Level = LogLevel.Debug,
            Message = "Начало подписанного документа.")]
        public partial void DebugDocumentProcessBegin();

        /// <summary>
        /// Завершение обработки подписанного документа.
        /// </summary>

        [LoggerMessage(
            EventId = 4104,
            Level = LogLevel.Debug,
            Message = "Обработка подписанного документа завершена.")]
        public partial void DebugDocumentProcessEnd();

        /// <summary>
        /// Ошибка десериализации сообщения.
        /// </summary>
        /// <param name="exception">Исключения при десериализации сообщения.</param>
        /// <param name="errorMessage">Текст ошибки.</param>

        [LoggerMessage(
            EventId = 16384,
            Level = LogLevel.Error,
            Message = "Ошибка десериализации полученного сообщения. Подробности: {errorMessage}")]
        public partial void ErrorDocumentDeserialization(JsonException exception, string? errorMessage);

        /// <summary>
        /// Неизвестная ошибка десериализации сообщения.
        /// </summary>

        [LoggerMessage(
            EventId = 16385,
            Level = LogLevel.Error,
            Message = "Неизвестная ошибка десериализации полученного сообщения.")]
        public partial void ErrorDocumentDeserialization();

        /// <summary>
        /// Прерывание настройки служб.
        /// </summary>

        [LoggerMessage(
            EventId = 16386,
            Level = LogLevel.Error,
            Message = "Ошибка настройки служб.")]
        public partial void ErrorDocumentServiceSetup();

        /// <summary>
        /// Ошибка обработки сообщения.
        /// </summary>
        /// <param name="exceptio">Исключение при обработке сообщения.</param>
        /// <param name="errorMessage">Текст ошибки.</param>

        [LoggerMessage(
            EventId = 16387,
            Level = LogLevel.Error,
            Message = "Ошибка обработки сообщения. Подробности: {errorMessage}")]
        public partial void ErrorDocumentGeneric(Exception exceptio, string? errorMessage);
    }
}
