/*
 * Registers MIME type lookup: binds MimeTypesOptions to its configuration section and adds
 * LookupMimeTypeResolver as the single shared IMimeTypeResolver.
 */
using Archive.Configuration;
using Archive.Configuration.Options;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.Common.Utilities.Mime
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddMimeTypeResolver(this IServiceCollection services)
        {
            // The section is named by MimeTypesOptions.SectionName and read from the registered
            // IConfiguration.
            services.AddOptions<MimeTypesOptions>().BindConfiguration(MimeTypesOptions.SectionName);

            services.AddSingleton<IMimeTypeResolver, LookupMimeTypeResolver>();
            return services;
        }
    }
}
