/*
 * Registers log storage for dependency injection. It binds the Elasticsearch and Manticore Search
 * option sections from configuration, then reads the LoggingService value of the general options
 * section to choose which ILogStorageService implementation is added with scoped lifetime.
 */
using System;
using Archive.Configuration.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.Services.LogStorageService;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddLogStorage(
        this IServiceCollection services,
        IConfiguration configuration
    )
    {
        // Both option sets are bound whichever backend is chosen.
        services.Configure<ElasticsearchOptions>(configuration.GetSection(ElasticsearchOptions.SectionName));
        services.Configure<ManticoreSearchOptions>(configuration.GetSection(ManticoreSearchOptions.SectionName));
        var section = configuration.GetSection(GeneralOptions.SectionName);

        var loggingService = section.GetValue<string>("LoggingService");

        // A missing section or a blank value falls back to the Elasticsearch implementation
        // instead of failing.
        if (!section.Exists() || string.IsNullOrWhiteSpace(loggingService))
        {
            return services.AddScoped<ILogStorageService, ElasticLogStorageService>();
        }

        // Case and surrounding whitespace are ignored, so " ManticoreSearch " selects Manticore,
        // while any other value throws during registration.
        return loggingService.Trim().ToLower() switch
        {
            "elasticsearch" => services.AddElasticLogStorage(),
            "manticoresearch" => services.AddManticoreLogStorage(),
            _ => throw new InvalidOperationException(
                $"Unknown logging service: {loggingService}."
            ),
        };
    }

    private static IServiceCollection AddElasticLogStorage(
        this IServiceCollection services
    )
    {
        return services.AddScoped<ILogStorageService, ElasticLogStorageService>();
    }

    private static IServiceCollection AddManticoreLogStorage(
        this IServiceCollection services
    )
    {
        return services.AddScoped<ILogStorageService, ManticoreLogStorageService>();
    }
}
