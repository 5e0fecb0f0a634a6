using Archive.BE.Notifications;
using Archive.BL.NotificationLogic.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.BL.NotificationLogic;

/// <summary>
///     Notifications helper methods for the <see cref="IServiceCollection" />.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    ///     Register all notifications-related stuff.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The same service collection.</returns>
    public static IServiceCollection AddNotifications(this IServiceCollection services)
    {
        services.AddStatusNotificationManagerLogger();
        // Only the status notification manager and its logger are registered here;
        // INotificationManagerLogger must be registered elsewhere for other managers.
        services.AddScoped<INotificationManager<StatusNotification>, StatusNotificationManager>(); // must be Scoped due to user repository

        return services;
    }
}
