/*
 * Searches logs in Elasticsearch and returns the matching messages. Each Find call builds its own
 * connection settings and client from the configured address, because the target index depends on
 * the filters. The query always limits by date and level, adds a container match only when
 * ContainerId is given, sorts newest first and returns at most Amount documents. A response that
 * is not valid ends in an exception instead of an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Archive.Configuration.Options;
using Archive.Logger.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Nest;

namespace Archive.Services.LogStorageService;

/// <summary>Сервис управления журналом в Elasticsearch.</summary>
public class ElasticLogStorageService : ILogStorageService
{
    private readonly ElasticsearchOptions _options;

    public ElasticLogStorageService(IOptions<ElasticsearchOptions> options)
    {
        _options = options.Value;
    }

    public async Task<List<LogMessage>> Find(LogFilters filters)
    {
        // Mapping Timestamp to the @timestamp field lets the returned documents fill Timestamp,
        // and it matches the field used by the range filter and the sort.
        var connection = new ConnectionSettings(new Uri(_options.ServiceAddress))
            .DefaultMappingFor<LogMessage>(m => m.PropertyName(f => f.Timestamp, "@timestamp"));

        if (string.IsNullOrWhiteSpace(filters.LogIndex))
        {
            // With no index given, the wildcard pattern searches every index whose name starts
            // with "archive.".
            connection.DefaultIndex("archive.*");
        }
        else
        {
            connection.DefaultIndex(filters.LogIndex);
        }

        var client = new ElasticClient(connection);

        // The two branches differ only in the container clause. NEST joins QueryContainers with &&
        // into one bool query that requires every clause.
        var result = string.IsNullOrWhiteSpace(filters.ContainerId)
            ? await client.SearchAsync<LogMessage>(d => d
                .Query(q => AddRangeDateFilter(q, filters.DateFrom, filters.DateTo) &&
                            AddLogLevelFilter(q, filters.LogLevel))
                .Sort(b => b.Descending("@timestamp"))
                .Size(filters.Amount))
            : await client.SearchAsync<LogMessage>(d => d
                .Query(q => AddRangeDateFilter(q, filters.DateFrom, filters.DateTo) &&
                            AddLogLevelFilter(q, filters.LogLevel) &&
                            AddContainerIdFilter(q, filters.ContainerId))
                .Sort(b => b.Descending("@timestamp"))
                .Size(filters.Amount));

        // The message prefers the server's reason and falls back to the transport exception's
        // message. That exception is also kept as the inner exception.
        if (!result.IsValid)
        {
            throw new InvalidOperationException(
                $"Log search failed: {result.ServerError?.Error?.Reason ?? result.OriginalException?.Message}",
                result.OriginalException);
        }

        return result.Documents.ToList();
    }

    /// <summary>
    /// Both bounds are inclusive, so a log stamped exactly at DateFrom or DateTo is returned.
    /// </summary>
    private static QueryContainer AddRangeDateFilter<T>(QueryContainerDescriptor<T> query, DateTime from, DateTime to)
        where T : class
        => query
            .DateRange(v => v
                .Field("@timestamp")
                .GreaterThanOrEquals(from)
                .LessThanOrEquals(to));

    /// <summary>
    /// NEST treats a match with a null or empty query as conditionless and leaves it out, so a
    /// missing level does not narrow the search.
    /// </summary>
    private static QueryContainer AddLogLevelFilter(QueryContainerDescriptor<LogMessage> query, string? logLevel)
        => query
            .Match(d => d
                .Field(m => m.Level)
                .Query(logLevel));

    /// <summary>
    /// The container id is read from the nested fields.containerId property, not from a mapped
    /// LogMessage member.
    /// </summary>
    private static QueryContainer AddContainerIdFilter(QueryContainerDescriptor<LogMessage> query, string containerId)
        => query
            .Match(x => x
                .Field(new Field("fields.containerId"))
                .Query(containerId));
}
