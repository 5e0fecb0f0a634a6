/*
 * Takes queued save requests and hands each to the document saver. Any failure is logged and the
 * message is republished with a delay through the consumer, so no exception leaves ProcessAsync.
 */
using Archive.BE.RequestModels;
using Archive.Services.MessageBroker.Common;
using Archive.Services.MessageBroker.Consumer;

using Microsoft.Extensions.Logging;

namespace Archive.BL.Ca.Documents;

public class DocumentQueueProcessor : IDocumentQueueProcessor
{
    private readonly IDocumentSaver _documentSaver;
    private readonly ILogger<DocumentQueueProcessor> _logger;

    public DocumentQueueProcessor(IDocumentSaver documentSaver, ILogger<DocumentQueueProcessor> logger)
    {
        _documentSaver = documentSaver;
        _logger = logger;
    }

    public async Task ProcessAsync(IConsumer consumer, SaveDocumentRequestQueueMessage message)
    {
        try
        {
            await _documentSaver.SaveAsync(message.Request);
        }
            catch (Exception ex)
        {
            // Null-conditional access keeps the log call from throwing when the message or its
            // request is null.
            _logger.LogError(ex, "Archive CA. Unable to save document {@containerId}. Error: {@errorMessage}.", message?.Request?.ContainerId.ToString(), ex.Message);

            _logger.LogDebug("Trying to send message back to queue with a delay.");
            var processmessage = consumer.PublishDelayed(message);
            // A failed republish is only logged, and the message gets no further retry here.
            if (processmessage.IsErr)
            {
                _logger.LogError("Unable to send message back to queue with a delay. Details: {@errorMessage}", processmessage.Error);
            }
        }

    }
}
