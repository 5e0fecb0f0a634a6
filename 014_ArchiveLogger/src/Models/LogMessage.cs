// One log record as read back from the log storage (Elasticsearch or Manticore).
using Microsoft.Extensions.Logging;

namespace Archive.Logger.Models;

public class LogMessage
{
    public Guid Id { get; set; }

    public DateTimeOffset Timestamp { get; set; }

    public LogLevel Level { get; set; }

    public string MessageTemplate { get; set; }

    public string Message { get; set; }

    public Dictionary<string, object> Fields { get; set; }
}
