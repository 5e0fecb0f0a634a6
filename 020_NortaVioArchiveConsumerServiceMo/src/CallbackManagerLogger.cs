/*
 * Turns the callback manager's processing steps into structured log events. Static scope delegates
 * attach the container ID, plugin name and event ID to entries logged while a scope is open.
 * Source-generated partial methods write debug and error entries with fixed IDs through the one
 * injected logger, and their generated bodies check whether the level is enabled before
 * formatting. Debug events 4096 to 4104 follow a message from receipt through service setup,
 * deserialization and document processing, and error events start at 16384. An Exception-typed
 * parameter is attached to the entry as its exception rather than filling a placeholder.
 */
using Microsoft.Extensions.Logging;
using System;

namespace NortaVio.Archive.Consumer.Service.Models.Loggers;

/// <summary>
/// Логгирование для <see cref="CallbackManager"/>.
/// </summary>
public partial class CallbackManagerLogger : ICallbackManagerLogger
{
    /// <summary>
    /// The logging source generator picks up this field for every partial method below, so it is
    /// the only logger the class writes through.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// Taking ILogger&lt;CallbackManager&gt; files every entry under the CallbackManager category,
    /// so log filters set for that class govern this output, not filters for this class.
    /// </summary>
    public CallbackManagerLogger(ILogger<CallbackManager> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Built once for the type. DefineScope parses the template ahead of time, and each call hands
    /// the formatted state to the logger's BeginScope, so containerId becomes a named property on
    /// entries logged while the scope lives.
    /// </summary>
    private static readonly Func<ILogger, Guid, IDisposable?> s_documentCallbackContainerScope =
        LoggerMessage.DefineScope<Guid>("Контейнер {containerId}");

    /// <summary>
    /// The plugin name goes into the scope as pluginName, and the deserialization-end message notes
    /// that this name may be null.
    /// </summary>
    private static readonly Func<ILogger, string, IDisposable?> s_documentCallbackPluginScope =
        LoggerMessage.DefineScope<string>("Плагин {pluginName}");

    /// <summary>
    /// Keyed by a Guid for each callback event, so entries from separate events can be told apart
    /// within the same container and plugin scopes.
    /// </summary>
    private static readonly Func<ILogger, Guid, IDisposable?> s_documentCallbackScope =
        LoggerMessage.DefineScope<Guid>("Событие {documentCallbackEventId}");

    /// <inheritdoc />
    public IDisposable? BeginDocumentCallbackContainerScope(Guid containerId)
    {
        // May return null when the logging provider keeps no scopes, and a using statement over a
        // null resource simply skips disposal.
        return s_documentCallbackContainerScope(_logger, containerId);
    }

    /// <inheritdoc />
    public IDisposable? BeginDocumentCallbackPluginScope(string pluginName)
    {
        return s_documentCallbackPluginScope(_logger, pluginName);
    }

    /// <inheritdoc />
    public IDisposable? BeginDocumentCallbackScope(Guid documentCallbackEventId)
    {
        // Scopes nest with any already open, so when the caller opens all three in turn, inner
        // entries carry the container, plugin and event properties together.
        return s_documentCallbackScope(_logger, documentCallbackEventId);
    }

    /// <inheritdoc />
    public IDisposable? BeginNotificationCallbackScope(Guid containerId, global::Archive.Enums.DocumentEnums.ContainerStatus newStatus)
    {
        return null;
    }

    /// <inheritdoc />
    public IDisposable? BeginSignatureCallbackContainerScope(Guid containerId)
    {
        return null;
    }

    /// <inheritdoc />
    public IDisposable? BeginSignatureCallbackPluginScope(string pluginName)
    {
        return null;
    }

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 4096,
        Level = LogLevel.Debug,
        Message = "Получено сообщение. Размер: {paylaodSize}.")]
    public partial void DebugDocumentMessageRecieved(int paylaodSize);

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 4097,
        Level = LogLevel.Debug,
        Message = "Начало обработки полученного сообщения.")]
    public partial void DebugDocumentBegin();

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 4098,
        Level = LogLevel.Debug,
        Message = "Обработка сообщения завершена.")]
    public partial void DebugDocumentEnd();

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 4099,
        Level = LogLevel.Debug,
        Message = "Начало настройки служб.")]
    public partial void DebugDocumentServiceSetupBegin();

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 4100,
        Level = LogLevel.Debug,
        Message = "Службы настроены.")]
    public partial void DebugDocumentServiceSetupEnd();

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 4101,
        Level = LogLevel.Debug,
        Message = "Начало десериализации сообщения.")]
    public partial void DebugDocumentMessageDeserializationBegin();

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 4102,
        Level = LogLevel.Debug,
        Message = "Сообщение десериализовано. Идентификатор контейнера: {containerId}. Имя используемого плагина (может быть null): {pluginName}. Размер подписанного документа: {documentSize}.")]
    public partial void DebugDocumentMessageDeserializationEnd(Guid containerId, string pluginName, int documentSize);

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 4103, 
        Level = LogLevel.Debug,
        Message = "Начало подписанного документа.")]
    public partial void DebugDocumentProcessBegin();

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 4104,
        Level = LogLevel.Debug,
        Message = "Обработка подписанного документа завершена.")]
    public partial void DebugDocumentProcessEnd();

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 16384,
        Level = LogLevel.Error,
        Message = "Ошибка десериализации полученного сообщения. Подробности: {errorMessage}")]
    public partial void ErrorDocumentDeserialization(System.Text.Json.JsonException exception, string errorMessage);

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 16385,
        Level = LogLevel.Error,
        Message = "Неизвестная ошибка десериализации полученного сообщения.")]
    public partial void ErrorDocumentDeserialization();

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 16386,
        Level = LogLevel.Error,
        Message = "Ошибка настройки служб.")]
    public partial void ErrorDocumentServiceSetup();

    /// <inheritdoc />
    [LoggerMessage(
        EventId = 16387,
        Level = LogLevel.Error,
        Message = "Ошибка обработки сообщения. Подробности: {errorMessage}")]
    public partial void ErrorDocumentGeneric(Exception exceptio, string errorMessage);
}
