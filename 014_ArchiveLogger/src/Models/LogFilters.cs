// Filters of a log storage search.
namespace Archive.Logger.Models;

/// <summary>
/// Search criteria for stored log records. DateFrom and DateTo are not nullable, so each is
/// DateTime.MinValue when it is not set.
/// </summary>
public class LogFilters
{
    public string LogIndex { get; set; }

    public string LogLevel { get; set; }

    public DateTime DateFrom { get; set; }

    public DateTime DateTo { get; set; }

    public int Amount { get; set; }

    public string ContainerId { get; set; }
}
