// Creates a time tracer named after the component that measures its operations.
namespace Archive.Logger.TimeTracer;

public interface ITimeTracerFactory
{
    ITimeTracer Create(string name);
}
