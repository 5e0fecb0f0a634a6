/*
 * Registers the data access layer with dependency injection: the EF Core context, the repositories
 * and their loggers, and the general options. AddDal is the entry point that callers use. Its enum
 * argument decides which certificate repository, the user one or the admin one, is registered. The
 * database provider and the connection string are both read from configuration when the context is
 * registered.
 */
using Archive.Configuration.Options;
using Archive.DAL.AdditionalOcspServiceRepository;
using Archive.DAL.Base;
using Archive.DAL.Base.Config;
using Archive.DAL.DocumentRepository;
using Archive.DAL.Logging;
using Archive.DAL.UsersRepository;
using Archive.DAL.UsersRepository.Logging;
using NortaVio.Archive.Configuration.Management;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.DAL
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registration order does not matter here, because dependencies are resolved only when
        /// services are requested.
        /// </summary>
        public static IServiceCollection AddDal(this IServiceCollection services, IConfiguration config, CertificateRepositoryType certificateRepositoryType)
        {
            services.AddArchiveDbContext(config);
            services.AddContainerRepository();
            services.AddAdditionalOcspServiceRepository();
            services.AddNotificationRepository();
            services.AddOptionsManager<GeneralOptions>(config);
            services.AddSingleton<ReportRepositoryLogger>();
            services.AddScoped<IReportRepository, ReportRepository>();
            // The switch has no default, so any value other than User or Admin leaves the user and
            // certificate repositories unregistered.
            switch (certificateRepositoryType)
            {
                case CertificateRepositoryType.User:
                    services.AddUserRepository();
                    break;
                case CertificateRepositoryType.Admin:
                    services.AddUserRepositoryAdmin();
                    break;
            }

            return services;
        }

        public static IServiceCollection AddNotificationRepository(this IServiceCollection services)
        {
            services.AddSingleton<INotificationRepositoryLogger, NotificationRepositoryLogger>();
            services.AddScoped<INotificationRepository, NotificationRepository>();
            return services;
        }
        private static IServiceCollection AddArchiveDbContext(this IServiceCollection services, IConfiguration config)
        {
            var connection = config.GetConnectionString("DefaultConnection");
            // Reads the key built from GeneralOptions.SectionName followed by ":DatabaseProvider";
            // if the key is absent, the result is null.
            var provider = config.GetValue<string>(GeneralOptions.SectionName + ":DatabaseProvider");
            // The lambda captures the provider and connection values read above. It runs each time
            // context options are built, and the resolver applies provider-specific settings with
            // that connection string.
            services.AddDbContext<ArchiveDbContext>(options =>
            {
                EfCoreOptionsResolver
                    .GetCoreConfig(provider)
                    .UseDb(options, connection);
            });
            return services;
        }
    }
}
