/*
 * Registers WorkerLogger as one shared IWorkerLogger instance for the whole host.
 */
using System.Diagnostics.CodeAnalysis;

namespace Archive.SignUpdaterService.Logging;

[ExcludeFromCodeCoverage]
public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddWorkerLogging(this IServiceCollection services)
    {
        services.AddSingleton<IWorkerLogger, WorkerLogger>();
        return services;
    }
}
