/*
 * A queue message that names a report request by its id, serialized as "id", on fixed
 * report-request exchange and queue names.
 */
using System.Text.Json.Serialization;
using Archive.Services.MessageBroker.Common;

namespace Archive.BE.RequestModels;

public class ReportRequestQueueMessage : IQueueMessage {
    [JsonPropertyName("id")]
    public string Id { get; set; } = null!;

    public string GetExchange() => "archive.reports.requests.exchange";

    public string GetQueue() => "archive.reports.requests.queue";
}
