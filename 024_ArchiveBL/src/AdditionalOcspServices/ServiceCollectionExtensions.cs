/*
 * Registers the additional OCSP service manager for dependency injection with scoped lifetime and
 * returns the collection so calls can be chained.
 */
using Archive.BL.AdditionalOcspServices;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.BL.AdditionalOcspServices;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddAdditionalOcspServiceManager(
        this IServiceCollection services)
    {
        services.AddScoped<IAdditionalOcspServiceManager, AdditionalOcspServiceManager>();

        return services;
    }
}
