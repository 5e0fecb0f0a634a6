/*
 * Queues log events and hands them in batches to ManticoreSearchBatchedSink, sending the first at
 * once and then every two seconds within the configured size and queue limits.
 */
namespace Serilog.Sinks.ManticoreSearch;

using System;
using Serilog.Sinks.PeriodicBatching;

public class ManticoreSearchSink : PeriodicBatchingSink
{
    public ManticoreSearchSink(ManticoreSearchSinkConfiguration options)
        : this(new ManticoreSearchBatchedSink(options), new PeriodicBatchingSinkOptions
        {
            Period = TimeSpan.FromSeconds(2),
            BatchSizeLimit = options.BatchSizeLimit,
            QueueLimit = options.QueueLimit,
            EagerlyEmitFirstEvent = true
        })
    {
    }

    /// <summary>
    /// Private, so callers cannot change the fixed period or the eager first emit.
    /// </summary>
    private ManticoreSearchSink(IBatchedLogEventSink batchedSink, PeriodicBatchingSinkOptions options)
        : base(batchedSink, options)
    {
    }
}
