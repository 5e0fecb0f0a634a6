/*
 * Registers the user repository, the certificate logger and one of two certificate repository
 * implementations. The admin and user variants share the common registrations. They differ only in
 * whether ICertificateRepository resolves to the admin subclass, which adds a real superuser
 * lookup.
 */
using Archive.DAL.UsersRepository.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.DAL.UsersRepository
{
    public static class ServiceCollectionExtensions
    {
        private static IServiceCollection AddUserRepositoryCommon(this IServiceCollection services)
        {
            services.AddScoped<IUserRepository, UserRepository>();
            services.AddScoped<ICertificateRepositoryLogger, CertificateRepositoryLogger>();
            return services;
        }

        public static IServiceCollection AddUserRepositoryAdmin(this IServiceCollection services)
        {
            services.AddUserRepositoryCommon();
            // Scoped like the EF Core context it depends on, so each scope gets its own repository
            // and context.
            services.AddScoped<ICertificateRepository, AdminCertificateRepository>();
            return services;
        }

        public static IServiceCollection AddUserRepository(this IServiceCollection services)
        {
            services.AddUserRepositoryCommon();
            services.AddScoped<ICertificateRepository, CertificateRepository>();
            return services;
        }
    }
}
