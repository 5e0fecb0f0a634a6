/*
 * Declares a class holding a concurrent string queue field, with a constructor that performs no
 * setup.
 */
using System.Collections.Concurrent;

namespace Archive.Logger.TimeTracer
{
    internal class TimeTraceWriter
    {
        private readonly ConcurrentQueue<string> _queue;

        public TimeTraceWriter()
        {
        }
    }
}
