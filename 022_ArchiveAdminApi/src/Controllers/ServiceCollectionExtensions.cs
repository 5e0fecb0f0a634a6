/*
 * Registers the controller logger classes as singletons and returns the same collection, so
 * registration calls can be chained.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Archive.AdminApi.Controllers;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddControllerLoggers(this IServiceCollection services)
    {
        services.AddSingleton<ReportControllerLogger>();
        services.AddSingleton<UserControllerLogger>();
        return services;
    }
}
