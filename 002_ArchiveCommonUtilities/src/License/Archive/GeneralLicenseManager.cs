/*
 * Checks the "AR" product license. It reuses LicenseManagerBase unchanged and only binds
 * GeneralLicenseInfo and its own options marker.
 */
using Archive.Configuration.Options;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.Logging;

namespace Archive.Common.Utilities.License.Archive;

/// <summary>
/// Validates the LicenseConfiguration section, bound under the options name "GeneralLicenseManager".
/// </summary>
public class GeneralLicenseManager : LicenseManagerBase<GeneralLicenseInfo>
{
    /// <summary>
    /// Validation runs during construction. The nameof string is the options name used for each
    /// configuration read and in the log prefixes.
    /// </summary>
    public GeneralLicenseManager(IOptionsManagerMarked<LicenseConfigurationOptions, GeneralLicenseManager> optionsManager,
                                 ILogger<GeneralLicenseManager> logger,
                                 IInstallDateProvider installDateProvider)
        : base(optionsManager, logger, installDateProvider, nameof(GeneralLicenseManager))
    { }
}
