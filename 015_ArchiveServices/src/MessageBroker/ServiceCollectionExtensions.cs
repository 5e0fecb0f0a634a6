using Archive.Configuration.Options;
using Archive.Services.RabbitMq;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.Services.MessageBroker;

/// <summary>
/// Provides methods for dependency injection.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Adds RabbitMQ for legacy API.
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddRabbitMqLegacy(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // The legacy queue service and its logger are singletons, so one instance holds its broker
        // state for the application's lifetime.
        services.AddOptionsManager<RabbitMqOptionsLegacy>(configuration);
        services.AddSingleton<RabbitMqServiceLogger>();
        services.AddSingleton<IQueueService, RabbitMqService>();
        return services;
    }

    /// <summary>
    /// Adds RabbitMQ consumers for messages.
    /// </summary>
    /// <param name="services"></param>
    /// <param name="configuration"></param>
    /// <returns></returns>
    public static IServiceCollection AddRabbitMqConsumers(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // The consumer options are bound through the options manager, which lets the consumer
        // manager receive reloads.
        services.AddOptionsManager<Consumer.RabbitMqConnectionCollectionOptions>(configuration);

        services.AddSingleton<Consumer.IConsumerManager, Consumer.RabbitMqConsumerManager>();

        return services;
    }

    /// <summary>
    /// Adds RabbitMQ publishers for sending messages into RabbitMQ.
    /// </summary>
    /// <param name="services"></param>
    /// <param name="configuration"></param>
    /// <returns></returns>
    public static IServiceCollection AddRabbitMqPublishers(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Bound through plain Configure from the "RabbitMq" section, the same section name the
        // consumer options declare.
        services.Configure<Publisher.RabbitMqPublisherOptions>(configuration.GetSection("RabbitMq"));

        // Singleton, so the connection and model caches kept by RabbitMqPublisher are shared by
        // every caller.
        services.AddSingleton<Publisher.IPublisher, Publisher.RabbitMqPublisher>();

        return services;
    }
}
