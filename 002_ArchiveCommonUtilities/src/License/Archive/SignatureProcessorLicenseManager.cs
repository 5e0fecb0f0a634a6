using Archive.Configuration.Options;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.Logging;

namespace Archive.Common.Utilities.License.Archive;

/// <inheritdoc cref="LicenseManagerBase{T}"/>
public class SignatureProcessorLicenseManager : LicenseManagerBase<SignatureProcessorLicenseInfo>
{
    /// <inheritdoc cref="LicenseManagerBase{T}"/>
    public SignatureProcessorLicenseManager(
        IOptionsManagerMarked<LicenseConfigurationOptions, SignatureProcessorLicenseManager> options,
        ILogger<SignatureProcessorLicenseManager> logger,
        IInstallDateProvider installDateProvider
    )
        : base(options, logger, installDateProvider, nameof(SignatureProcessorLicenseManager))
    {
    }
}
