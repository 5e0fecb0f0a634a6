using Archive.Configuration.Options;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.Logging;

namespace Archive.Common.Utilities.License.ArchiveCa;

/// <summary>
/// Validates against the configuration section named "CaLicenseManager".
/// </summary>
public class CaLicenseManager : LicenseManagerBase<CaLicenseInfo>
{
    public CaLicenseManager(IOptionsManagerMarked<LicenseConfigurationOptions, CaLicenseManager> options,
                            ILogger<CaLicenseManager> logger,
                            IInstallDateProvider installDateProvider)
        : base(options, logger, installDateProvider, nameof(CaLicenseManager))
    { }
}
