// Time tracer and its factory: each measurement becomes one line "time;component;operation;milliseconds" in the TimeTraceWriter.
namespace Archive.Logger.TimeTracer;

internal class TimeTracer(string name, TimeTraceWriter writer) : ITimeTracer
{
    public void Log(string operation, TimeSpan elapsed) =>
        writer.Write($"{DateTimeOffset.Now:O};{name};{operation};{elapsed.TotalMilliseconds}");
}

internal class TimeTracerFactory(TimeTraceWriter writer) : ITimeTracerFactory
{
    public ITimeTracer Create(string name) => new TimeTracer(name, writer);
}
