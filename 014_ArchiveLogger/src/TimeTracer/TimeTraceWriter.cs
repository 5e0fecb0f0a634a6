/*
 * Queues time trace lines and appends them to the trace file once a second and on dispose; with no
 * file path given, tracing is off and lines are dropped.
 */
using System.Collections.Concurrent;

namespace Archive.Logger.TimeTracer
{
    internal class TimeTraceWriter : IDisposable
    {
        private readonly ConcurrentQueue<string> _queue;
        private readonly string _path;
        private readonly Timer _timer;

        public TimeTraceWriter(string path)
        {
            _queue = new ConcurrentQueue<string>();
            _path = path;
            if (_path is not null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
                _timer = new Timer(_ => Flush(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            }
        }

        public void Write(string line)
        {
            if (_path is not null)
                _queue.Enqueue(line);
        }

        public void Flush()
        {
            lock (_queue)
            {
                var lines = new List<string>();
                while (_queue.TryDequeue(out var line))
                    lines.Add(line);
                if (lines.Count > 0)
                    File.AppendAllLines(_path, lines);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
            if (_path is not null)
                Flush();
        }
    }
}
