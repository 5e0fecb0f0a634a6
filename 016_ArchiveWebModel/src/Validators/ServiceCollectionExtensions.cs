using Microsoft.Extensions.DependencyInjection;

namespace Archive.Web.Model.Validators;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddAdditionalOcspServiceApiRequestValidator(this IServiceCollection services)
    {
        // Scoped like the repositories it reads; the logger holds no per-request state.
        services.AddScoped<IAdditionalOcspServiceApiRequestValidator, AdditionalOcspServiceApiRequestValidator>();
        services.AddSingleton<AdditionalOcspServiceApiRequestValidatorLogger>();
        return services;
    }
}
