using System.Text.Json.Serialization;

namespace Archive.Services.QueueWorker.Models;

/// <summary>
/// Raw queue information from RabbitMQ Management API.
/// </summary>
public class RawQueueStatus
{
    /// <summary>
    /// Name of the queue.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// Count of messages in queue.
    /// </summary>
    [JsonPropertyName("messages")]
    public required int Messages { get; init; }
}
