/*
 * Checks the "AC" product license through the shared LicenseManagerBase logic, binding
 * CaLicenseInfo and this class as the options marker.
 */
using Archive.Configuration.Options;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.Logging;

namespace Archive.Common.Utilities.License.ArchiveCa;

/// <summary>
/// Validates the ArchiveCa:LicenseConfiguration section, bound under the options name "CaLicenseManager".
/// </summary>
public class CaLicenseManager : LicenseManagerBase<CaLicenseInfo>
{
    /// <summary>
    /// Validates during construction. The nameof string is the options name for every configuration
    /// read and the prefix in log lines.
    /// </summary>
    public CaLicenseManager(IOptionsManagerMarked<LicenseConfigurationOptions, CaLicenseManager> options,
                            ILogger<CaLicenseManager> logger,
                            IInstallDateProvider installDateProvider)
        : base(options, logger, installDateProvider, nameof(CaLicenseManager))
    { }
}
