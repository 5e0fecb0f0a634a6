/*
 * Builds the service registrations for the archive's hosts: the client and admin web APIs, several
 * queue consumers, and two database tools. Each entry point is an IServiceCollection extension
 * that returns the collection, so calls chain. Most entry points combine the shared private
 * helpers ConfigureCommonApi, ConfigureCommonConsumer, ConfigureSignatureParser and
 * ConfigureDbContext with host-specific scoped or singleton registrations. The main
 * ArchiveDbContext is set up through EfCoreOptionsResolver from a provider name and a connection
 * string. AddArchiveCa always registers the CA license manager, but adds the CA database catalogue
 * and related services only when its section exists and enables the module.
 */
using System;
using Archive.BE.Notifications;
using Archive.BL;
using Archive.BL.AdditionalOcspServices;
using Archive.BL.AuthLogic;
using Archive.BL.Ca.Crypto;
using Archive.BL.Ca.Databases;
using Archive.BL.Ca.Documents;
using Archive.BL.DocumentLogic;
using Archive.BL.DocumentLogic.Loggers;
using Archive.BL.FormValidationLogic;
using Archive.BL.LogStorage;
using Archive.BL.Monitoring;
using Archive.BL.NotificationLogic;
using Archive.Common.Utilities.License;
using Archive.Common.Utilities.Mime;
using Archive.Configuration.Options;
using Archive.Cryptography.AsnHelper;
using Archive.Cryptography.SignatureEnhance;
using Archive.Cryptography.SignatureEnhance.Loggers;
using Archive.DAL;
using Archive.DAL.AdditionalOcspServiceRepository;
using Archive.DAL.Base;
using Archive.DAL.Base.Config;
using Archive.DAL.DbStore;
using Archive.DAL.DbStore.Repository;
using Archive.DAL.DocumentRepository;
using Archive.DAL.DocumentStore.Adapter.ExternalInterfaces;
using Archive.DAL.DocumentStore.Store;
using Archive.DAL.UsersRepository;
using Archive.Logger;
using Archive.Logger.TimeTracer;
using Archive.Services.LogStorageService;
using Archive.Services.MessageBroker;
using Archive.Services.QueueWorker;
using Archive.Services.QueueWorker.Logging;
using Archive.Web.Model.Validators;
using Archive.Web.Model.Validators.Ca;
using NortaVio.Archive.Configuration.Management;
using NortaVio.Archive.Plugins.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Archive.Configuration;

/// <summary>Configuring container for API.</summary>
public static class ContainerConfiguration
{
    /// <summary>
    ///     Configures the provided IServiceCollection for clients using the specified IConfiguration.
    /// </summary>
    /// <param name="source">The IServiceCollection to be configured.</param>
    /// <param name="config">The IConfiguration containing the configuration settings.</param>
    /// <returns>The configured IServiceCollection.</returns>
    public static IServiceCollection ConfigureClientApi(this IServiceCollection source, IConfiguration config)
    {
        // Compared with the admin chain, the client chain uses CertificateValidationBl and
        // AddUserRepository. It has no notification, log storage, monitoring, queue status or
        // report registrations.
        return source
            .AddHttpContextAccessor()
            .AddRabbitMqLegacy(config)
            .ConfigureDbContext(config)
            .ConfigureCommonApi(config)
            .AddScoped<IDocumentSavingBL, DocumentSavingBL>()
            .ConfigureSignatureParser(config)
            .AddScoped<IDocumentSearchBl, DocumentSearchBl>()
            .AddScoped<ICertificateValidationBl, CertificateValidationBl>()
            .AddUserRepository()
            .AddScoped<IFormValidationBl, FormValidationBl>()
            .AddMimeTypeResolver()
            .AddPlugins(config)
            .AddArchiveCa(config);
    }

    /// <summary>
    ///     Configures the admin API by adding necessary services to the provided <paramref name="source" /> service
    ///     collection.
    /// </summary>
    /// <param name="source">The service collection to which the admin API needs to
    /// be configured.</param>
    /// <param name="config">The configuration settings for configuring the admin API.</param>
    /// <returns>The updated service collection with the admin API configured.</returns>
    public static IServiceCollection ConfigureAdminApi(this IServiceCollection source, IConfiguration config)
    {
        // Same base as the client chain, but with CertificateValidationBlAdmin, the admin user
        // repository, and the monitoring, RabbitMQ queue status, log storage and report services
        // that only this API resolves.
        return source
            .AddHttpContextAccessor()
            .AddRabbitMqLegacy(config)
            .ConfigureDbContext(config)
            .ConfigureCommonApi(config)
            .AddScoped<IDocumentSavingBL, DocumentSavingBL>()
            .ConfigureSignatureParser(config)
            .AddScoped<IDocumentSearchBl, DocumentSearchBl>()
            .AddScoped<ICertificateValidationBl, CertificateValidationBlAdmin>()
            .AddUserRepositoryAdmin()
            .AddNotificationRepository()
            .AddScoped<ILogStorageBl, LogStorageBl>()
            .AddScoped<IMonitoringBl, MonitoringBl>()
            .AddSingleton<IRabbitQueueStatusServiceLogger, RabbitQueueStatusServiceLogger>()
            .AddScoped<IQueueStatusService, RabbitQueueStatusService>()
            .AddScoped<IReportRepository, ReportRepository>()
            .AddSingleton<ReportRepositoryLogger>()
            .AddScoped<IFormValidationBl, FormValidationBl>()
            .AddMimeTypeResolver()
            .AddPlugins(config)
            .AddArchiveCa(config);
    }

    /// <summary>
    ///     Configures the provided <see cref="IServiceCollection" /> with the database context
    ///     using the provided <paramref name="config" /> for connection string and provider settings.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection" /> to configure.</param>
    /// <param name="config">The <see cref="IConfiguration" /> containing the connection string and provider settings.</param>
    /// <returns>The configured <see cref="IServiceCollection" />.</returns>
    public static IServiceCollection ConfigureDbContext(
        this IServiceCollection services,
        IConfiguration config)
    {
        // GetConnectionString reads the DefaultConnection entry of the ConnectionStrings section.
        // The provider name comes from the DatabaseProvider key under the GeneralOptions section.
        var connection = config.GetConnectionString("DefaultConnection");
        var provider = config.GetValue<string>(GeneralOptions.SectionName + ":DatabaseProvider");
        // The connection string and provider are read once at registration and captured by the
        // lambda, so every scoped context built later uses these values.
        services.AddDbContext<ArchiveDbContext>(options =>
            {
                // The provider name selects which EF Core configuration is applied to the options
                // builder, together with the captured connection string.
                EfCoreOptionsResolver
                    .GetCoreConfig(provider)
                    .UseDb(options, connection);
            },
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);

        return services;
    }

    /// <summary>
    /// Income document consumer: license and OCSP basics, the main database, RabbitMQ, document
    /// saving with signature parsing, and the status notification manager.
    /// </summary>
    public static IServiceCollection ConfigureIncomeDocumentConsumer(
        this IServiceCollection source,
        IConfiguration config)
    {
        return source
            .ConfigureCommonConsumer(config)
            .ConfigureDbContext(config)
            .AddRabbitMqLegacy(config)
            .AddScoped<IContainerRepository, ContainerRepository>()
            .AddScoped<IDocumentSavingBL, DocumentSavingBL>()
            .ConfigureSignatureParser(config)
            .AddScoped<INotificationManager<StatusNotification>, StatusNotificationManager>();
    }

    /// <summary>
    /// Registers only the database context and the report repository with its logger. It does not
    /// call ConfigureCommonConsumer, so no GeneralOptions manager or license registration is added
    /// here.
    /// </summary>
    public static IServiceCollection ConfigureReportConsumer(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        return services
            .ConfigureDbContext(configuration)
            .AddScoped<IReportRepository, ReportRepository>()
            .AddSingleton<ReportRepositoryLogger>();
    }

    /// <summary>
    /// Registration order in this chain does not matter for resolution, because services are built
    /// only when requested. That is why ConfigureDbContext can sit mid-chain.
    /// SignatureEnhancementOptions is bound from its own section, and both loggers are singletons.
    /// </summary>
    public static IServiceCollection ConfigureSignUpdaterConsumer(this IServiceCollection services,
        IConfiguration configuration)
    {
        return services
            .ConfigureCommonConsumer(configuration)
            .AddScoped<ISignatureEnhancementManager, SignatureEnhancementManager>()
            .AddContainerRepository()
            .AddScoped<IUserRepository, UserRepository>()
            .AddScoped<ISignatureEnhancer, SignatureEnhancer>()
            .Configure<SignatureEnhancementOptions>(
                configuration.GetSection(SignatureEnhancementOptions.SectionName))
            .ConfigureDbContext(configuration)
            .AddSingleton<ISignatureEnhancementManagerLogger, SignatureEnhancementManagerLogger>()
            .AddSingleton<ISignatureEnhancerLogger, SignatureEnhancerLogger>()
            .AddRabbitMqLegacy(configuration)
            .AddNotifications()
            .AddPlugins(configuration)
            .UseTimeTracer(configuration);
    }

    /// <summary>
    /// NotificationQueueOptions is bound from a section literally named NotificationQueue, not from
    /// a constant on the options type.
    /// </summary>
    public static IServiceCollection ConfigureNotificationConsumer(this IServiceCollection services,
        IConfiguration config)
    {
        return services
            .ConfigureCommonConsumer(config)
            .Configure<NotificationQueueOptions>(config.GetSection("NotificationQueue"))
            .AddScoped<INotificationManager<StatusNotification>, StatusNotificationManager>()
            .AddScoped<IContainerRepository, ContainerRepository>()
            .AddScoped<IUserRepository, UserRepository>()
            .AddRabbitMqLegacy(config)
            .ConfigureDbContext(config);
    }

    public static IServiceCollection ConfigureDocumentFiller(this IServiceCollection services,
        IConfiguration configuration)
    {
        // Unlike the API and consumer paths, this tool reads the top-level keys ConnectionString
        // and Provider rather than the ConnectionStrings section and the GeneralOptions provider
        // key.
        var connectionString = configuration.GetValue<string>("ConnectionString");
        var provider = configuration.GetValue<string>("Provider");

        services.AddDbContext<ArchiveDbContext>(options =>
            {
                EfCoreOptionsResolver
                    .GetCoreConfig(provider)
                    .UseDb(options, connectionString);
            },
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);

        services.AddScoped<IContainerRepository, ContainerRepository>();
        services.AddScoped<IDocumentSavingBlSimplified, DocumentSavingBlSimplified>();

        // AddOptions registers the options infrastructure, because this path does not go through
        // the helpers that would otherwise add it.
        services.AddOptions();

        return services;
    }

    public static IServiceCollection ConfigureDocumentUpdater(this IServiceCollection services,
        IConfiguration config)
    {
        // Reading the section's Value gives the same string as GetValue<string> for a plain key,
        // and null when the key is absent.
        var connection = config.GetSection("ConnectionString").Value;
        var provider = config.GetValue<string>("Provider");

        services.AddDbContext<ArchiveDbContext>(options =>
            {
                EfCoreOptionsResolver
                    .GetCoreConfig(provider)
                    .UseDb(options, connection);
            },
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);
        services.AddOptions();
        services.AddScoped<IContainerRepository, ContainerRepository>();

        return services;
    }

    /// <summary>
    /// Setup shared by the consumer hosts: the GeneralOptions manager, licensing, and the
    /// additional OCSP service repository.
    /// </summary>
    private static IServiceCollection ConfigureCommonConsumer(this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddOptionsManager<GeneralOptions>(configuration);
        services.UseLicense(configuration);
        services.AddAdditionalOcspServiceRepository();

        return services;
    }

    /// <summary>
    /// Setup shared by both web APIs. Kestrel server options and form options are bound from the
    /// Kestrel and FormOptions sections, so server and form limits can be set in configuration.
    /// </summary>
    private static IServiceCollection ConfigureCommonApi(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddOptionsManager<GeneralOptions>(configuration);
        services.UseLicense(configuration);
        services.Configure<Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions>(configuration.GetSection("Kestrel"));
        services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(configuration.GetSection("FormOptions"));
        services.AddLogStorage(configuration);
        services.AddAdditionalOcspServiceRepository();
        services.AddAdditionalOcspServiceManager();
        services.AddAdditionalOcspServiceApiRequestValidator();
        services.AddContainerRepository();
        services.AddScoped<IDocumentService, DocumentService>();
        services.UseTimeTracer(configuration);

        return services;
    }

    private static IServiceCollection ConfigureSignatureParser(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<SignatureProcessingOptions>(configuration.GetSection("SignatureProcessing"));
        // The SVSAddress value chooses the parser implementation. A missing, empty or
        // whitespace-only value such as "  " keeps the DI-built SignatureParser; any other text
        // selects the SVS-backed parser.
        var svsAddr = configuration.GetValue<string>("SVSAddress");
        if (string.IsNullOrWhiteSpace(svsAddr))
        {
            services.AddScoped<ISignatureParser, SignatureParser>();
        }
        else
        {
            // The factory ignores the service provider and constructs SignatureParserSvs directly
            // with the captured address, once per scope.
            services.AddScoped<ISignatureParser>(provider => new SignatureParserSvs(svsAddr));
        }

        return services;
    }

    /// <summary>
    ///     Архив УЦ.
    /// </summary>
    public static IServiceCollection AddArchiveCa(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // GetSection never returns null; a missing section is only detected later through Exists.
        IConfigurationSection caSection = configuration.GetSection(ArchiveCaOptions.SectionName);
        IConfigurationSection licenseSection = caSection.GetSection(LicenseConfigurationOptions.SectionName);

        // The license options are bound from the license subsection nested inside the CA section,
        // with the CaLicenseManager type name passed as the mark.
        services.AddOptionsManagerMarked<
            LicenseConfigurationOptions, Common.Utilities.License.ArchiveCa.CaLicenseManager>(
            licenseSection,
            nameof(Common.Utilities.License.ArchiveCa.CaLicenseManager));

        // Registered with the module off as well, so the CA controller can be built and answer that the
        // module is not available. This gives the CA license manager a single instance for the container's lifetime.
        services
            .AddSingleton<Common.Utilities.License.ILicenseManager<
                    Common.Utilities.License.ArchiveCa.CaLicenseInfo>, Common.Utilities.License.ArchiveCa.CaLicenseManager>();

        // With no CA section at all, the module adds nothing more and the host runs as a plain archive.
        if (!caSection.Exists())
        {
            return services;
        }

        // GetValue<bool> returns false when the key is missing, so a CA section without
        // UseArchiveCa leaves the module off.
        var useCa = caSection.GetValue<bool>(nameof(ArchiveCaOptions.UseArchiveCa));
        if (!useCa)
        {
            // Here too, only the CA license options and license manager have been registered.
            return services;
        }

        services.AddOptionsManager<ArchiveCaOptions>(configuration);
        // ConfigureDatabaseCatalogue throws when the catalogue connection string is blank.
        // Enabling the module without that string therefore fails during registration, before the
        // host starts.
        services.ConfigureDatabaseCatalogue(configuration);
        services.AddScoped<IDatabaseManager, DatabaseManager>();
        services.AddScoped<IDbStoreRepository, DbStoreRepository>();
        services.AddScoped<IConfigurationStore, ConfigurationStore>();

        // The document manager factory is a singleton, so one instance is shared by all scopes.
        services.AddSingleton<IDocumentManagerFactory, DocumentManagerFactory>();

        services.AddDatabaseApiRequestValidator();

        // The hash provider parameters are fixed to the GOST 34.10-2012 256-bit algorithm. The
        // factory lambda runs on the first resolve, and that single instance is reused afterwards.
        services.AddSingleton<IHashProviderFactory, HashProviderFactory>(q =>
        {
            var (providerType, providerName) =
                HashAlgorithmHelper.GetCryptoApiParams(HashAlgorithmType.Gost3410_2012_256);
            return new HashProviderFactory(providerType, providerName);
        });

        return services;
    }

    /// <summary>
    ///     Использует потребитель для СУБД Архив УЦ.
    /// </summary>
    public static IServiceCollection UseDocumentConsumer(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // AddArchiveCa applies the same section checks as above. The queue options, saver and
        // processor below are registered whatever it decided about the module.
        services.AddArchiveCa(configuration);
        services.AddOptionsManager<DocumentQueueOptions>(configuration);
        services.AddScoped<IDocumentSaver, ArchiveCaDocumentSaver>();
        services.AddScoped<IDocumentQueueProcessor, DocumentQueueProcessor>();
        return services;
    }

    /// <summary>
    ///     Регистрирует репозиторий каталога баз данных для работы через БД справочника.
    /// </summary>
    private static IServiceCollection ConfigureDatabaseCatalogue(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // The catalogue connection string is read from a ConnectionStrings:DatabaseCatalogue entry
        // nested inside the CA section. The provider name is the general one shared with the main
        // ArchiveDbContext.
        var dbStoreSection = configuration.GetSection(ArchiveCaOptions.SectionName);
        var dbStoreConnStr = dbStoreSection.GetConnectionString("DatabaseCatalogue");
        var provider = configuration.GetValue<string>(GeneralOptions.SectionName + ":DatabaseProvider");
        // A null, empty or whitespace-only catalogue connection string raises
        // InvalidOperationException instead of registering a context that could not connect.
        if (string.IsNullOrWhiteSpace(dbStoreConnStr))
        {
            throw new InvalidOperationException("Отсутствует строка подключения к каталогу баз данных Архив УЦ.");
        }

        // DbStoreDbContext is a separate scoped context from ArchiveDbContext, built with the same
        // provider but the catalogue connection string.
        services.AddDbContext<DbStoreDbContext>(options =>
            {
                EfCoreOptionsResolver
                    .GetCoreConfig(provider)
                    .UseDb(options, dbStoreConnStr);
            },
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);
        return services;
    }
}
