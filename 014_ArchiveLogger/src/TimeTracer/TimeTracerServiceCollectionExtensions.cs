// Registers the time tracer factory; tracing is written to TimeTracer:Path (default logs/timetrace.log) when TimeTracer:Enabled is true.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.Logger.TimeTracer;

public static class TimeTracerServiceCollectionExtensions
{
    public static IServiceCollection UseTimeTracer(this IServiceCollection services, IConfiguration configuration)
    {
        var section = configuration.GetSection("TimeTracer");
        var path = section.GetValue<bool>("Enabled")
            ? section["Path"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "timetrace.log")
            : null;
        services.AddSingleton(_ => new TimeTraceWriter(path));
        services.AddSingleton<ITimeTracerFactory, TimeTracerFactory>();
        return services;
    }
}
