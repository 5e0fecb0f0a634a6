/*
 * True only when every bit of flag is also set in value.
 */
namespace Archive.Common.Utilities.License
{
    public static class LicenseStateExtensions
    {
        public static bool StateHasFlag(this LicenseState value, LicenseState flag)
        {
            return (value & flag) == flag;
        }
    }
}
