/*
 * Registers the additional OCSP service repository for dependency injection as a scoped service,
 * and returns the same collection so calls can chain.
 */
using Microsoft.Extensions.DependencyInjection;
using Archive.DAL.Interfaces.Repositories;

namespace Archive.DAL.AdditionalOcspServiceRepository;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddAdditionalOcspServiceRepository(this IServiceCollection services)
    {
        services.AddScoped<IAdditionalOcspServiceRepository, AdditionalOcspServiceRepository>();
        return services;
    }
}
