/*
 * Builds the license manager as UseLicense registers it, from in-memory settings with an
 * organization and an optional serial, and with the install date fixed by the test. One test
 * checks the trial on its own, and the other checks a serial that fails validation.
 */
using Archive.Common.Utilities.License;
using Archive.Common.Utilities.License.Archive;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.Tests.Foundation;

public class LicenseManagerTests
{
    private sealed class FixedInstallDate(DateTime date) : IInstallDateProvider
    {
        public DateTime GetInstallDate() => date;
    }

    private static ILicenseManager<GeneralLicenseInfo> Manager(DateTime installDate, string serial = null)
    {
        var settings = new Dictionary<string, string> { ["LicenseConfiguration:Organization"] = "Org" };
        if (serial != null)
            settings["LicenseConfiguration:Serial"] = serial;
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        // The later AddSingleton wins when a single IInstallDateProvider is resolved, so the fixed
        // date replaces any provider UseLicense registers.
        return new ServiceCollection().AddLogging().UseLicense(configuration)
            .AddSingleton<IInstallDateProvider>(new FixedInstallDate(installDate))
            .BuildServiceProvider().GetRequiredService<ILicenseManager<GeneralLicenseInfo>>();
    }

    [Fact]
    public void WithoutSerial_TrialAppliesUntilThreeMonthsAfterInstall()
    {
        // Installed a day ago, inside the trial, so the license holds and is reported as trial.
        var fresh = Manager(DateTime.Now.AddDays(-1));
        Assert.True(fresh.CheckLicense());
        Assert.True(fresh.IsTrial());

        // Four months since install is past the trial, and with no serial nothing else applies.
        Assert.False(Manager(DateTime.Now.AddMonths(-4)).CheckLicense());
    }

    [Fact]
    public void WrongSerial_IsRefused()
    {
        // A well-formed serial whose checksum (GOST R 34.11-94) does not match, refused by the comparison: only the (expired) trial could apply.
        var manager = Manager(DateTime.Now.AddMonths(-4), "AR100-00000-00000-00000-00000");
        Assert.False(manager.CheckLicense());
        // The license text must carry both the invalid-license notice and the wrong
        // company-or-serial message.
        Assert.Contains("не действительна", manager.GetLicenseText());
        Assert.Contains("Неверное имя компании и/или серийный номер.", manager.GetLicenseText());
    }
}
