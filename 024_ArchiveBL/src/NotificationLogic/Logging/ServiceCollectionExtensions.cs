/*
 * DI helpers that register the notification loggers as singletons and return the same collection
 * so calls can be chained.
 */
using Archive.BE.Notifications;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.BL.NotificationLogic.Logging;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddNotificationManagerLogger<TMessage>(this IServiceCollection services)
    {
        // Each call adds another INotificationManagerLogger registration. Resolving a single
        // instance yields the last one registered.
        services.AddSingleton<INotificationManagerLogger, NotificationManagerLogger<TMessage>>();

        return services;
    }

    public static IServiceCollection AddStatusNotificationManagerLogger(this IServiceCollection services)
    {
        services.AddSingleton<IStatusNotificationManagerLogger, StatusNotificationManagerLogger>();

        return services;
    }
}
