using Archive.Services.MessageBroker.Common;
using RabbitMQ.Client;
using System.Text;
using System.Text.Json;

namespace Archive.Services.MessageBroker.Consumer;

/// <summary>
/// A received message wrapped for handlers; it can also be republished because it implements
/// IQueueMessage.
/// </summary>
public class MessageInfo : IQueueMessage
{
    /// <summary>
    /// Gets or sets message content.
    /// </summary>
    public required ReadOnlyMemory<byte> Content { get; set; }

    /// <summary>
    /// Gets or sets exchange of message.
    /// </summary>
    public required string Exchange { get; set; }

    /// <summary>
    /// Gets or sets routing key of message.
    /// </summary>
    public required string RoutingKey { get; set; }

    /// <summary>
    /// Gets or sets properties of message.
    /// </summary>
    public required IBasicProperties BasicProperties { get; set; }

    /// <summary>
    /// Deserializes message content into object of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">Type to deserialize message to.</typeparam>
    /// <returns>Deserialized object or null.</returns>
    public T? Deserialize<T>()
    {
        var body = GetContentString();
        // Throws JsonException on invalid JSON; the literal "null" yields default.
        var typed = JsonSerializer.Deserialize<T>(body);
        return typed;
    }

    /// <inheritdoc />
    public string GetExchange()
    {
        return Exchange;
    }

    /// <inheritdoc />
    public string GetQueue()
    {
        // Delivery arguments carry no queue name, so callers must not ask for one.
        throw new InvalidOperationException("Queue is not avalable in MessageInfo.");
    }

    /// <inheritdoc />
    public string GetRoutingKey()
    {
        return RoutingKey;
    }

    /// <inheritdoc />
    public string GetContentString()
    {
        return Encoding.UTF8.GetString(Content.Span);
    }

    /// <inheritdoc />
    public ReadOnlyMemory<byte> GetContentBytes()
    {
        return Content;
    }

    /// <inheritdoc />
    public ReadOnlyMemory<byte> GetContentBytes(string contentString)
    {
        // The argument is ignored, and the stored content is returned.
        return Content;
    }
}
