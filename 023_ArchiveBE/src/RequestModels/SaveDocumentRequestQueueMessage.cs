/*
 * A request to store document content for a container, optionally naming a plugin. It is wrapped
 * in a message for the documents exchange and queue.
 */
using System.Text.Json.Serialization;
using Archive.Services.MessageBroker.Common;

namespace Archive.BE.RequestModels;

public class SaveDocumentRequest {
    [JsonConstructor]
    public SaveDocumentRequest(Guid containerId, byte[] content, string? pluginName = null) {
        ContainerId = containerId;
        Content     = content;
        PluginName  = pluginName;
    }

    public Guid   ContainerId { get; }
    public byte[] Content     { get; }
    public string? PluginName { get; }
}

public class SaveDocumentRequestQueueMessage : IQueueMessage {
    [JsonConstructor]
    public SaveDocumentRequestQueueMessage(SaveDocumentRequest request) {
        Request = request;
    }

    public SaveDocumentRequest Request { get; }

    public string GetExchange() => "archive.ca.documents.exchange";

    public string GetQueue() => "archive.ca.documents.queue";
}
