using System;
using System.Text.Json;

using Archive.Enums;
using Archive.Logger;

namespace NortaVio.Archive.Consumer.Service.Models.Loggers
{
    /// <summary>
    /// Debug events take IDs from 4096 upward and error events from 16384 upward, so each event
    /// keeps a distinct ID that log filters can match. New events should continue their range
    /// without reusing an ID.
    /// </summary>
    public interface ICallbackManagerLogger : IBaseLogger
    {
        /// <summary>
        /// Метод создает область видимости для логгера для контейнера.
        /// </summary>
        /// <param name="containerId">Идентификатор контейнера для области видимости логгера.</param>
        /// <returns>
        /// IDisposable объект для использования в конструкции using.
        /// </returns>
        IDisposable? BeginDocumentCallbackContainerScope(Guid containerId);

        /// <summary>
        /// Метод создает область видимости для логгера для плагина.
        /// </summary>
        /// <param name="pluginName">Имя плагина для области видимости логгера.</param>
        /// <returns>
        /// IDisposable объект для использования в конструкции using.
        /// </returns>
        IDisposable? BeginDocumentCallbackPluginScope(string pluginName);

        /// <summary>
        /// Метод создает область видимости для логгера.
        /// </summary>
        /// <param name="documentCallbackEventId">Идентификатор события для области видимости логгера.</param>
        /// <returns>
        /// IDisposable объект для использования в конструкции using.
        /// </returns>
        IDisposable? BeginDocumentCallbackScope(Guid documentCallbackEventId);

        /// <summary>
        /// Implementations may return null. Callers should use a using statement, which accepts
        /// null, rather than calling Dispose directly.
        /// </summary>
        IDisposable? BeginNotificationCallbackScope(Guid containerId, DocumentEnums.ContainerStatus newStatus);

        /// <summary>
        /// Implementations may return null, so callers must not rely on this scope showing up in
        /// log output.
        /// </summary>
        IDisposable? BeginSignatureCallbackContainerScope(Guid containerId);

        /// <summary>
        /// Implementations may return null, so callers must not rely on this scope showing up in
        /// log output.
        /// </summary>
        IDisposable? BeginSignatureCallbackPluginScope(string pluginName);

        /// <summary>
        /// Размер полученного сообщения.
        /// </summary>
        /// <param name="paylaodSize">Размер сообщения в байтах.</param>
        void DebugDocumentMessageRecieved(int paylaodSize);

        /// <summary>
        /// Начало обработки полученного сообщения.
        /// </summary>
        void DebugDocumentBegin();

        /// <summary>
        /// Завершение обработки полученного сообщения.
        /// </summary>
        void DebugDocumentEnd();

        /// <summary>
        /// Начало настройки служб.
        /// </summary>
        void DebugDocumentServiceSetupBegin();

        /// <summary>
        /// Завершение настройки служб.
        /// </summary>
        void DebugDocumentServiceSetupEnd();

        /// <summary>
        /// Начало десериализации полученного сообщения.
        /// </summary>
        void DebugDocumentMessageDeserializationBegin();

        /// <summary>
        /// Завершение десериализации полученного сообщения.
        /// </summary>
        /// <param name="containerId">Идентификатор контейнера получателя сообщения в полученном сообщении.</param>
        /// <param name="pluginName">Имя плагина-расширения в полученном сообщении.</param>
        /// <param name="documentSize">Размер подписанного документа в полученном сообщении.</param>
        void DebugDocumentMessageDeserializationEnd(
            Guid containerId, string? pluginName, int documentSize);

        /// <summary>
        /// Начало обработки подписанного документа.
        /// </summary>
        void DebugDocumentProcessBegin();

        /// <summary>
        /// Завершение обработки подписанного документа.
        /// </summary>
        void DebugDocumentProcessEnd();

        /// <summary>
        /// Ошибка десериализации сообщения.
        /// </summary>
        /// <param name="exception">Исключения при десериализации сообщения.</param>
        void ErrorDocumentDeserialization(JsonException exception, string? errorMessage);

        /// <summary>
        /// Неизвестная ошибка десериализации сообщения.
        /// </summary>
        void ErrorDocumentDeserialization();

        /// <summary>
        /// Прерывание настройки служб.
        /// </summary>
        void ErrorDocumentServiceSetup();

        /// <summary>
        /// Ошибка обработки сообщения.
        /// </summary>
        /// <param name="exception">Исключение при обработке сообщения.</param>
        void ErrorDocumentGeneric(Exception exception, string? errorMessage);
    }
}
