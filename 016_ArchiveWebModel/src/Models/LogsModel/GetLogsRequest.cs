/*
 * Log search request with defaults covering the last 30 days and 1000 entries, plus an extension
 * that copies it into LogFilters field for field.
 */
using Archive.Logger.Models;

namespace Archive.Web.Model.Models.LogsModel;

public class LogsRequest
{
    /// <summary>
    /// Both dates take DateTime.Now when the object is created, so an omitted range ends at request
    /// time.
    /// </summary>
    public DateTime DateFrom { get; set; } = DateTime.Now - TimeSpan.FromDays(30);

    public DateTime DateTo { get; set; } = DateTime.Now;

    public string LogIndex { get; set; } = "";

    public string LogLevel { get; set; } = "";

    public int Amount { get; set; } = 1000;

    public string ContainerId { get; set; } = "";
}

public static class LogsRequestExtensions
{
    public static LogFilters ToFilters(this LogsRequest logsRequest)
    {
        return new LogFilters
        {
            LogIndex = logsRequest.LogIndex,
            LogLevel = logsRequest.LogLevel,
            DateFrom = logsRequest.DateFrom,
            DateTo = logsRequest.DateTo,
            Amount = logsRequest.Amount,
            ContainerId = logsRequest.ContainerId
        };
    }
}
