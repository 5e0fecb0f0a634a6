/*
 * Defines the logging contract the callback manager depends on, so it can open scopes and record
 * each processing step without referring to the concrete logger or its event IDs.
 */
using System;

namespace NortaVio.Archive.Consumer.Service.Models.Loggers;

/// <summary>
/// <see cref="CallbackManagerLogger"/>
/// </summary>
public interface ICallbackManagerLogger
{
    /// <summary>
    /// Each Begin method returns a scope handle that may be null, and the caller disposes it to end
    /// the scope.
    /// </summary>
    public IDisposable? BeginDocumentCallbackContainerScope(Guid containerId);
    public IDisposable? BeginDocumentCallbackPluginScope(string pluginName);
    public IDisposable? BeginDocumentCallbackScope(Guid documentCallbackEventId);

    public IDisposable? BeginNotificationCallbackScope(Guid containerId, global::Archive.Enums.DocumentEnums.ContainerStatus newStatus);

    public IDisposable? BeginSignatureCallbackContainerScope(Guid containerId);
    public IDisposable? BeginSignatureCallbackPluginScope(string pluginName);
    public void DebugDocumentMessageRecieved(int paylaodSize);

    public void DebugDocumentBegin();

    public void DebugDocumentEnd();

    public void DebugDocumentServiceSetupBegin();

    public void DebugDocumentServiceSetupEnd();

    public void DebugDocumentMessageDeserializationBegin();

    public void DebugDocumentMessageDeserializationEnd(Guid containerId, string pluginName, int documentSize);

    public void DebugDocumentProcessBegin();

    public void DebugDocumentProcessEnd();

    /// <summary>
    /// This overload carries the JSON parse failure and its text, while the parameterless one below
    /// covers deserialization failures with no exception to attach.
    /// </summary>
    public void ErrorDocumentDeserialization(System.Text.Json.JsonException exception, string errorMessage);

    public void ErrorDocumentDeserialization();

    public void ErrorDocumentServiceSetup();

    /// <summary>
    /// Catch-all for processing failures. The exception travels with the log entry, and
    /// errorMessage fills the details placeholder.
    /// </summary>
    public void ErrorDocumentGeneric(Exception exception, string errorMessage);
}
