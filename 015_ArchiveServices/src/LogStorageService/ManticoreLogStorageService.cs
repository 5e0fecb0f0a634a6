/*
 * Searches logs in Manticore Search through its SQL endpoint. The nested SqlFilterBuilder turns
 * the filters into a WHERE clause, and SearchSqlAsync builds the select, sends it with
 * UtilsApi.Sql and checks the reply's error field. Rows under "data" are read as LogMessageEntity
 * and converted to LogMessage. The work runs synchronously, and the result is wrapped in a
 * finished task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Archive.Configuration.Options;
using Archive.Logger.Models;
using ManticoreSearch.Api;
using ManticoreSearch.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Archive.Services.LogStorageService;

/// <summary>Сервис управления журналом в Manticore Search.</summary>
public class ManticoreLogStorageService : ILogStorageService
{
    private readonly HttpClient _httpClient;
    private readonly ManticoreSearchOptions _options;
    private readonly ILogger<ManticoreLogStorageService> _logger;

    public ManticoreLogStorageService(IOptions<ManticoreSearchOptions> options,
        ILogger<ManticoreLogStorageService> logger)
    {
        _options = options.Value;
        // One HttpClient is created per service instance and reused by every search it makes.
        _httpClient = new HttpClient();
        _logger = logger;
    }

    public async Task<List<LogMessage>> Find(LogFilters filters) => await SearchSqlAsync(filters);

    private Task<List<LogMessage>> SearchSqlAsync(LogFilters filters)
    {
        var utilsApi = new UtilsApi(_httpClient, new ManticoreSearch.Client.Configuration { BasePath = _options.ServiceAddress });
        // Blank values count as absent, so "  " adds no container or level condition.
        var containerIdIsNotNullOrWhiteSpace = !string.IsNullOrWhiteSpace(filters.ContainerId);
        var logLevelIsNotNullOrWhiteSpace = !string.IsNullOrWhiteSpace(filters.LogLevel);

        // The time filter is always added, so the WHERE clause is never empty. For example, a
        // range of 100 to 200 with container abc gives "(time >= 100 and time <= 200) and
        // properties.containerId = 'abc'".
        var where = new SqlFilterBuilder()
            .AddTimeFilter(filters.DateFrom, filters.DateTo)
            .AddLogLevelFilter(filters.LogLevel, logLevelIsNotNullOrWhiteSpace)
            .AddContainerIdFilter(filters.ContainerId, containerIdIsNotNullOrWhiteSpace)
            .Build();

        // Rows come back newest first, and Amount caps how many are returned.
        string query = $"select * from {_options.IndexName} where {where} order by time desc limit {filters.Amount}";
        _logger.LogDebug("Выполняется запрос на поиск журналов в ManticoreSearch: {@query}.", query);

        // SingleOrDefault expects at most one result object. More than one throws, and a result
        // that is not a JObject becomes null.
        var result = utilsApi
            .Sql(query)
            .GetList()
            .SingleOrDefault() as JObject;

        // A reply counts as well formed only if it has an "error" key. A missing key is reported
        // as an unknown format, even when data is present.
        if (result == null || !result.TryGetValue("error", out var errorMessage))
        {
            const string errorMessageText = "Ошибка при получении ответа ManticoreSearch: неизвестный формат запроса.";
            _logger.LogError(errorMessageText);
            throw new InvalidOperationException(errorMessageText);
        }

        // A present but empty error value means success. Any non-blank text is logged and thrown.
        string errorMessageString = errorMessage.Value<string>();
        if (!string.IsNullOrWhiteSpace(errorMessageString))
        {
            _logger.LogError("Ошибка при поиске журналов в ManticoreSearch. Подробности: {@errorMessage}.",
                errorMessageString);
            throw new InvalidOperationException("Ошибка при поиске журналов в ManticoreSearch. Подробности: " +
                                                errorMessageString + ".");
        }

        _logger.LogDebug("Запрос успешно выполнен.");

        // The data property must exist at this point, or the null-forgiving access fails.
        return Task.FromResult(result.Property("data")!.Value.ToObject<List<LogMessageEntity>>()!
            .Select(x => x.ToLogMessage())
            .ToList());
    }

    private class SqlFilterBuilder
    {
        private readonly List<string> _filters;

        public SqlFilterBuilder() => _filters = new List<string>();

        public SqlFilterBuilder AddTimeFilter(DateTimeOffset from, DateTimeOffset to)
        {
            // Offsets are converted to Unix seconds, and both ends are inclusive.
            _filters.Add($"(time >= {from.ToUnixTimeSeconds()} and time <= {to.ToUnixTimeSeconds()})");
            return this;
        }

        public SqlFilterBuilder AddContainerIdFilter(string containerId, bool condition)
        {
            if (condition)
            {
                // Backslashes are doubled before quotes are escaped. The other order would double
                // the backslash added in front of each quote. For example, a'b becomes a\'b and
                // a\b becomes a\\b.
                var escapedContainerId = containerId.Replace("\\", "\\\\").Replace("'", "\\'");
                _filters.Add("properties.containerId = '" + escapedContainerId + "'");
            }

            return this;
        }

        public SqlFilterBuilder AddLogLevelFilter(string logLevel, bool condition)
        {
            if (condition)
            {
                // The text is turned into a LogLevel, and its numeric value is compared with the
                // stored level column.
                _filters.Add($"level = {(int)logLevel.ToLogLevel()}");
            }

            return this;
        }

        /// <summary>
        /// Conditions are joined with "and" in the order they were added.
        /// </summary>
        public string Build() => string.Join(" and ", _filters);
    }

    private class LogMessageEntity
    {
        public long Id { get; set; }

        public string? Template { get; set; }

        public string Message { get; set; }

        public LogLevel Level { get; set; }

        /// <summary>
        /// Time is in Unix seconds, the same unit the time filter compares against.
        /// </summary>
        public long Time { get; set; }

        /// <summary>
        /// Properties holds a JSON object text, which ToLogMessage parses into the Fields
        /// dictionary.
        /// </summary>
        public string? Properties { get; set; }

        /// <summary>
        /// Id is a fresh Guid on every conversion, so the same row gets a different Id each time it
        /// is read.
        /// </summary>
        public LogMessage ToLogMessage() => new()
        {
            Fields = Properties == null
                ? null
                : JsonConvert.DeserializeObject<Dictionary<string, object?>>(Properties),
            Level = Level,
            MessageTemplate = Template,
            Message = Message,
            Timestamp = DateTimeOffset.FromUnixTimeSeconds(Time),
            Id = Guid.NewGuid()
        };
    }
}
