/*
 * Holds a license's serial, organization and module, with a validity flag and message fixed at
 * construction. The message-only constructor builds an invalid license with empty fields. The
 * other constructor trims both inputs, maps the first two serial characters to a module, and takes
 * its validity and message from LicenseVerifier.VerifyLicense.
 */
namespace Archive.Config.Models;

internal class License
{
    public string Serial { get; }

    public string Organization { get; }

    public string Message { get; }

    public AppModule Module { get; }

    public bool IsValid { get; }

    public License(string message)
    {
        Serial = "";
        Organization = "";
        Message = message;
        Module = AppModule.Unknown;
        IsValid = false;
    }

    public License(string serial, string organization)
    {
        Serial = serial.Trim();
        Organization = organization.Trim();
        if (serial.Length >= 2)
        {
            Module = LicenseVerifier.GetModuleByCode(serial[..2]);
        }
        else
        {
            Module = AppModule.Unknown;
        }

        var verifyResult = LicenseVerifier.VerifyLicense(Serial, Organization);
        if (verifyResult.IsFailure)
        {
            IsValid = false;
            Message = verifyResult.Error;
        }
        else
        {
            IsValid = true;
            Message = verifyResult.Value;
        }
    }
}
