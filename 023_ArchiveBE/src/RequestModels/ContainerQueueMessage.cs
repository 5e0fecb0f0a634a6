/*
 * A message for the signatures exchange and queue that carries a container id, a status,
 * signatures and an optional document. Byte arrays travel as Base64 strings and expiry times as
 * Unix seconds, so the message can move as JSON. It can be built from a container, from a
 * collection of stored Signature objects for changes to an existing container, or from ready-made
 * parts. The parameterless constructors let a deserializer create empty instances.
 */
using System.Text.Json.Serialization;
using Archive.BE.Signature;
using Archive.Services.MessageBroker.Common;
using NortaVio.Archive.Plugins.Design.Models;
using Archive.Enums;
using static Archive.Enums.DocumentEnums;

namespace Archive.BE.RequestModels;

public class ContainerQueueMessage : IQueueMessage {
    public class EncodedSignature {
        public              EncodedSignature(NortaVio.Archive.Plugins.Design.Models.Signature signature) {
            Raw     = Convert.ToBase64String(signature.Raw);
            // An unset (default) expiry is sent as null. Any other value becomes Unix seconds; for
            // example, one hour after the epoch gives 3600.
            Expires = signature.Expires == default(DateTimeOffset) ? null : signature.Expires.ToUnixTimeSeconds();
        }

        public EncodedSignature(byte[] raw, DateTimeOffset expires) {
            Raw     = Convert.ToBase64String(raw);
            Expires = expires == default(DateTimeOffset) ? null : expires.ToUnixTimeSeconds();
        }

        public EncodedSignature(byte[] raw, DateTime expires) {
            Raw     = Convert.ToBase64String(raw);
            // Casting a DateTime to DateTimeOffset treats Utc values as offset zero and Local or
            // Unspecified values as local time, so the resulting seconds depend on the Kind.
            Expires = expires == default(DateTime) ? null : ((DateTimeOffset)expires).ToUnixTimeSeconds();
        }

        public EncodedSignature() { }

        public string? Raw { get; set; }

        public long? Expires { get; set; }
    }

    public class EncodedDocument {
        public EncodedDocument(NortaVio.Archive.Plugins.Design.Models.Document document) {
            Raw = Convert.ToBase64String(document.Raw);
        }

        public EncodedDocument() { }

        public string? Raw { get; set; }
    }

    public string GetExchange() {
        return "archive.signatures.exchange";
    }

    public string GetQueue() {
        return "archive.signatures.queue";
    }

    public ContainerQueueMessage() { }

    public ContainerQueueMessage(string                      id,
                                 List<EncodedSignature>      signatures,
                                 EncodedDocument             document,
                                 DocumentEnums.ContainerStatus status) {
        Id         = id;
        Signatures = signatures;
        Document   = document;
        Status     = status;
    }

    /// <summary>
    /// Pre-sizes the list to the signature count and encodes each signature. A null Document stays
    /// null, and the status is cast across enum types by its numeric value.
    /// </summary>
    public ContainerQueueMessage(Container container) {
        Id         = container.Id.ToString();
        Signatures = new List<EncodedSignature>(container.Signatures.Count);

        foreach (var signature in container.Signatures)
            Signatures.Add(new EncodedSignature(signature));

        Document = container.Document is not null ? new EncodedDocument(container.Document) : null;
        Status   = (DocumentEnums.ContainerStatus)container.Status;
    }

    /// <summary>
    /// Use this constructor to perform some modifications to
    /// a container.
    /// </summary>
    public ContainerQueueMessage(Guid id, ICollection<Archive.BE.Signature.Signature> signatures, DocumentEnums.ContainerStatus status) {
        Id         = id.ToString();
        Document   = null;
        Status     = status;
        // Each stored Signature contributes only its raw bytes and expiration date. The document
        // is left null.
        Signatures = signatures.Select(x => new EncodedSignature(x.Raw, x.ExpirationDate)).ToList();
    }

    public string? Id { get; set; }
    public List<EncodedSignature>? Signatures { get; set; }
    public EncodedDocument?        Document   { get; set; }

    public DocumentEnums.ContainerStatus Status { get; set; }
}
