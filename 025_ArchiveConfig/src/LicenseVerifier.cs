/*
 * Checks a license serial by its first two characters: GetModuleByCode maps that prefix to an
 * AppModule, and VerifyLicense picks the matching license-info type, parses and verifies the
 * serial against the organization, and returns the license text. Whether that text comes back as
 * success or failure depends on whether the parsed object reports a verified state.
 */
using Archive.Common.Utilities.License;
using Archive.Common.Utilities.License.ArchiveCa;
using Archive.Config.Models;
using Archive.Common.Utilities.License.Archive;

namespace Archive.Config;

internal static class LicenseVerifier
{
    /// <summary>
    /// Matching is exact and case-sensitive, so "am" or " AM" map to AppModule.Unknown.
    /// </summary>
    public static AppModule GetModuleByCode(string productCode)
        => productCode switch
        {
            "AR" => AppModule.All,
            "AM" => AppModule.Api,
            "AT" => AppModule.Updater,
            "AC" => AppModule.ArchiveCa,
            _ => AppModule.Unknown
        };
    
    public static Result<string> VerifyLicense(string serial, string org)
    {
        var licenseResult = "Введённая лицензия имеет неправильный формат.";
        // Guards the range slice below, since serial[..2] throws on a one-character serial.
        if (serial.Length < 2) return Result.Failure<string>(licenseResult);
        var aModule = GetModuleByCode(serial[..2]);
        switch (aModule)
        {
            case AppModule.All:
                // The bool returned by the parse step is not read. The out object's
                // IsVerifiedState decides the outcome, and its GetLicenseText becomes either the
                // success value or the failure message, so a rejected license still reports its
                // text.
                LicenseInfoBase<GeneralLicenseInfo>
                    .TryParseAndVerifyLicense(serial, org, out var licenseInfoAr);
                licenseResult = licenseInfoAr.GetLicenseText();
                return licenseInfoAr.IsVerifiedState
                    ? licenseResult : Result.Failure<string>(licenseResult);
            case AppModule.Api:
                LicenseInfoBase<ApiLicenseInfo>
                    .TryParseAndVerifyLicense(serial, org, out var licenseInfoAm);
                licenseResult = licenseInfoAm.GetLicenseText();
                return licenseInfoAm.IsVerifiedState
                    ? licenseResult : Result.Failure<string>(licenseResult);
            case AppModule.Updater:
                LicenseInfoBase<SignatureProcessorLicenseInfo>
                    .TryParseAndVerifyLicense(serial, org, out var licenseInfoAt);
                licenseResult = licenseInfoAt.GetLicenseText();
                return licenseInfoAt.IsVerifiedState
                    ? licenseResult : Result.Failure<string>(licenseResult);
            case AppModule.ArchiveCa:
                LicenseInfoBase<CaLicenseInfo>
                    .TryParseAndVerifyLicense(serial, org, out var licenseInfoAc);
                licenseResult = licenseInfoAc.GetLicenseText();
                return licenseInfoAc.IsVerifiedState
                    ? licenseResult : Result.Failure<string>(licenseResult);
            // Unknown prefixes fail with the format message set at the top.
            default:
                return Result.Failure<string>(licenseResult);
        }
    }
}
