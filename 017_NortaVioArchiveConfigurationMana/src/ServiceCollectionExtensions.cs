using Archive.Configuration.Options;
using NortaVio.Archive.Base;
using NortaVio.Archive.Configuration.Management.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace NortaVio.Archive.Configuration.Management;

/// <summary>
///     Методы расширения для регистрации <see cref="IServiceCollection" />.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    ///     Регистрация менеджера настроек <see cref="IOptionsManager{TOptions}" />.
    /// </summary>
    /// <param name="services">
    ///     Сборка сервисов.
    /// </param>
    /// <param name="section">
    ///     Секция в конфигурации.
    /// </param>
    /// <typeparam name="TOptions">
    ///     Тип настроек.
    /// </typeparam>
    public static IServiceCollection AddOptionsManager<TOptions>(
        this IServiceCollection services, IConfigurationSection section)
        where TOptions : ValueObject, IOptionsWithSection, IValidatableOptions, IOptionsWithName
    {
        // Binds the section under the default options name, which is what the parameterless Get
        // reads.
        services.Configure<TOptions>(section);

        // Singleton so one change subscription and one callback serve the whole application.
        services.AddSingleton<IOptionsManager<TOptions>, OptionsManager<TOptions>>();

        // Registered as the same singleton type as in AddOptionsManagerMarked, so calling both for
        // one TOptions adds two registrations of the logger.
        services.AddSingleton<IOptionsManagerLogger<TOptions>, OptionsManagerLogger<TOptions>>();

        return services;
    }
    
    /// <summary>
    ///     Регистрация менеджера настроек из секции <c>TOptions.SectionName</c> конфигурации.
    /// </summary>
    public static IServiceCollection AddOptionsManager<TOptions>(
        this IServiceCollection services, IConfiguration configuration)
        where TOptions : ValueObject, IOptionsWithSection, IValidatableOptions, IOptionsWithName
        => services.AddOptionsManager<TOptions>(configuration.GetSection(TOptions.SectionName));

    /// <summary>
    ///     Регистрация менеджера помеченных настроек <see cref="IOptionsManagerMarked{TOptions,TMark}" />.
    /// </summary>
    /// <param name="services">
    ///     Сборка сервисов.
    /// </param>
    /// <param name="section">
    ///     Секция в конфигурации.
    /// </param>
    /// <param name="markName">
    ///     Имя метки.
    /// </param>
    /// <typeparam name="TOptions">
    ///     Тип настроек.
    /// </typeparam>
    /// <typeparam name="TMark">
    ///     Тип метки.
    /// </typeparam>
    public static IServiceCollection AddOptionsManagerMarked<TOptions, TMark>(
        this IServiceCollection services, IConfigurationSection section, string markName)
        where TOptions : ValueObject, IOptionsWithSection, IValidatableOptions, IOptionsWithName
    {
        // Binds the section under markName, so the marked options are reached by that name and not
        // by the default one.
        services.Configure<TOptions>(markName, section);
        // Each TMark gives a separate service type, so several sections of one TOptions can be
        // registered side by side.
        services.AddSingleton<IOptionsManagerMarked<TOptions, TMark>, OptionsManagerMarked<TOptions, TMark>>();

        services.AddSingleton<IOptionsManagerLogger<TOptions>, OptionsManagerLogger<TOptions>>();
        
        return services;
    }

    /// <summary>
    ///     Регистрация менеджера помеченных настроек из секции <c>TOptions.SectionName</c> конфигурации.
    /// </summary>
    public static IServiceCollection AddOptionsManagerMarked<TOptions, TMark>(
        this IServiceCollection services, IConfiguration configuration, string markName)
        where TOptions : ValueObject, IOptionsWithSection, IValidatableOptions, IOptionsWithName
        => services.AddOptionsManagerMarked<TOptions, TMark>(configuration.GetSection(TOptions.SectionName), markName);
}
