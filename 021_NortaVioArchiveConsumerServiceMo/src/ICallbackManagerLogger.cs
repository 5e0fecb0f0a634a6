/*
 * Declares the contract that callback processing logs through: scope starters that return
 * disposable handles, debug milestones for receiving, setting up, deserializing and processing a
 * message, and error reports for each of those stages.
 */
namespace NortaVio.Archive.Consumer.Service.Models.Loggers
{
    using System.Text.Json;
    using global::Archive.Enums;
    public interface ICallbackManagerLogger
    {
        /// <summary>
        /// Each Begin method returns a handle whose disposal ends the scope, so a caller wraps the
        /// work it covers in a using block.
        /// </summary>
        IDisposable BeginDocumentCallbackContainerScope(Guid containerId);
        IDisposable BeginDocumentCallbackPluginScope(string pluginName);
        IDisposable BeginDocumentCallbackScope(Guid documentCallbackEventId);
        IDisposable BeginNotificationCallbackScope(Guid containerId, DocumentEnums.ContainerStatus newStatus);
        IDisposable BeginSignatureCallbackContainerScope(Guid containerId);
        IDisposable BeginSignatureCallbackPluginScope(string pluginName);

        void DebugDocumentMessageRecieved(int paylaodSize);
        void DebugDocumentBegin();
        void DebugDocumentEnd();
        void DebugDocumentServiceSetupBegin();
        void DebugDocumentServiceSetupEnd();
        void DebugDocumentMessageDeserializationBegin();
        void DebugDocumentMessageDeserializationEnd(Guid containerId, string pluginName, int documentSize);
        void DebugDocumentProcessBegin();
        void DebugDocumentProcessEnd();

        /// <summary>
        /// The two ErrorDocumentDeserialization overloads differ only in whether an exception and
        /// detail text are supplied.
        /// </summary>
        void ErrorDocumentDeserialization(JsonException exception, string errorMessage);
        void ErrorDocumentDeserialization();
        void ErrorDocumentServiceSetup();
        void ErrorDocumentGeneric(Exception exception, string errorMessage);
    }
}
