/*
 * Checks the license of the "AM" product. All of the logic lives in LicenseManagerBase; this type
 * only fixes the license info type and the options marker.
 */
using Archive.Configuration.Options;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.Logging;

namespace Archive.Common.Utilities.License.Archive
{
    /// <summary>
    /// Validates the LicenseConfiguration section, bound under the options name "ApiLicenseManager".
    /// </summary>
    public class ApiLicenseManager : LicenseManagerBase <ApiLicenseInfo>
    {
        /// <summary>
        /// Construction validates at once. The nameof string becomes the options name the base
        /// passes to every Get.
        /// </summary>
        public ApiLicenseManager(IOptionsManagerMarked<LicenseConfigurationOptions, ApiLicenseManager> options,
                                 ILogger<ApiLicenseManager> logger,
                                 IInstallDateProvider installDateProvider)
            : base(options, logger, installDateProvider, nameof(ApiLicenseManager))
        { }
    }
}
