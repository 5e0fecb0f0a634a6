using Archive.Common.Utilities.License.Archive;
using Archive.Configuration.Options;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.Common.Utilities.License
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Each manager reads the LicenseConfiguration section through options named after its class
        /// (nameof), so the managers keep separate copies of the same section.
        /// </summary>
        public static IServiceCollection UseLicense(this IServiceCollection services, IConfiguration configuration)
        {
            // Core
            services.AddSingleton<ILicenseManager<GeneralLicenseInfo>, GeneralLicenseManager>();
            services.AddOptionsManagerMarked<LicenseConfigurationOptions, GeneralLicenseManager>(configuration, nameof(GeneralLicenseManager));

            // API
            services.AddSingleton<ILicenseManager<ApiLicenseInfo>, ApiLicenseManager>();
            services.AddOptionsManagerMarked<LicenseConfigurationOptions, ApiLicenseManager>(configuration, nameof(ApiLicenseManager));

            // Sig
            services.AddSingleton<ILicenseManager<SignatureProcessorLicenseInfo>, SignatureProcessorLicenseManager>();
            services.AddOptionsManagerMarked<LicenseConfigurationOptions, SignatureProcessorLicenseManager>(configuration, nameof(SignatureProcessorLicenseManager));

            // Install date
            services.AddSingleton<IInstallDateProvider, FileInstallDateProvider>();
            
            return services;
        }
    }
}
