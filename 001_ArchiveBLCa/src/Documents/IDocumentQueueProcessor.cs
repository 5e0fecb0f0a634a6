/*
 * Processes one queued save-document message together with the consumer that delivered it.
 */
using Archive.BE.RequestModels;
using Archive.Services.MessageBroker.Consumer;

namespace Archive.BL.Ca.Documents;

public interface IDocumentQueueProcessor
{
    Task ProcessAsync(IConsumer consumer, SaveDocumentRequestQueueMessage message);
}
