/*
 * Decodes a queue message back into a container. It returns either the container or an error,
 * instead of throwing, for a bad id, bad Base64 in a signature or bad Base64 in the document. A
 * missing expiry decodes to the default DateTimeOffset, which matches the encoder sending default
 * as null, and a missing document stays null.
 */
using NortaVio.Archive.Plugins.Design.Models;

using System;


namespace Archive.BE.RequestModels;

using Document = NortaVio.Archive.Plugins.Design.Models.Document;
using Signature = NortaVio.Archive.Plugins.Design.Models.Signature;

public static class ContainerQueueMessageExtensions {
    public static (Container? container, Exception? error) ToContainer(this ContainerQueueMessage message) {
        if (!Guid.TryParse(message.Id, out var guid))
            return (null, new Exception("Unable to parse container identifier."));

        var status     = (ContainerStatus)message.Status;
        var signatures = new List<Signature>(message.Signatures!.Count);
        try {
            foreach (var signature in message.Signatures)
                signatures.Add(new Signature(Convert.FromBase64String(signature.Raw!),
                                             signature.Expires.HasValue
                                                 ? DateTimeOffset.FromUnixTimeSeconds(signature.Expires.Value)
                                                 : default)
                              );
        } catch (Exception innerException) {
            // If any signature fails to decode, for example with a FormatException from invalid
            // Base64, the whole message is rejected and the cause is kept as the inner exception.
            return (null, new Exception("Unable to parse one or more signatures.", innerException));
        }

        Document document = null;
        if (message.Document is not null)
            try {
                document = new Document(Convert.FromBase64String(message.Document.Raw!));
            } catch (Exception innerException) {
                return (null, new Exception("Unable to parse signed document.", innerException));
            }

        return (new Container(guid, signatures, document, status), null);
    }
}
