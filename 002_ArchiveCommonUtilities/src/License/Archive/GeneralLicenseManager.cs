using Archive.Configuration.Options;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.Logging;

namespace Archive.Common.Utilities.License.Archive;

/// <summary>
/// Validates against the configuration section named "GeneralLicenseManager", which is keyed by the
/// class name.
/// </summary>
public class GeneralLicenseManager : LicenseManagerBase<GeneralLicenseInfo>
{
    public GeneralLicenseManager(IOptionsManagerMarked<LicenseConfigurationOptions, GeneralLicenseManager> optionsManager,
                                 ILogger<GeneralLicenseManager> logger,
                                 IInstallDateProvider installDateProvider)
        : base(optionsManager, logger, installDateProvider, nameof(GeneralLicenseManager))
    { }
}
