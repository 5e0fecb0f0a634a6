// Records how long a named operation took.
namespace Archive.Logger.TimeTracer;

public interface ITimeTracer
{
    void Log(string operation, TimeSpan elapsed);
}
