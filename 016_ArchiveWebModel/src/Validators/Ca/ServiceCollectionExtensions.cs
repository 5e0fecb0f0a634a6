/*
 * Registers the CA database request validator in the service collection and returns that same
 * collection, so more registrations can be chained.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Archive.Web.Model.Validators.Ca;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddDatabaseApiRequestValidator(this IServiceCollection services)
    {
        // Scoped like the database manager it asks.
        services.AddScoped<IDatabaseApiRequestValidator, DatabaseApiRequestValidator>();
        return services;
    }
}
