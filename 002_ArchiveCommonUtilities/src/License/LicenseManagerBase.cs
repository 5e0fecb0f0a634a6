/*
 * Keeps the current license for one product and answers checks against it. The constructor
 * registers a configuration-change callback and then runs ValidateLicense. That method tries the
 * configured serial and organization first and falls back to a trial computed from the install
 * date. Each configuration change repeats the validation and resets the warning interval.
 * CheckLicense re-tests the stored expiry on every call and logs a throttled warning when expiry
 * is near.
 */
using System;
using Archive.Configuration.Options;
using NortaVio.Archive.Base;
using NortaVio.Archive.Configuration.Management;
using Microsoft.Extensions.Logging;

namespace Archive.Common.Utilities.License;

/// <summary>
/// Базовый класс для проверки лицензии и временной лицензии.
/// </summary>
public abstract class LicenseManagerBase<T> : ILicenseManager<T> where T : LicenseInfoBase<T>
{
    protected readonly IOptionsManager<LicenseConfigurationOptions> OptionsManager;
    protected readonly ILogger<LicenseManagerBase<T>> Logger;

    /// <summary>
    /// Cleared by CheckLicense once the expiry has passed, and set again only by ValidateLicense
    /// after a configuration change.
    /// </summary>
    protected bool IsValid;
    protected T LicenseInfo;
    private DateTime _lastWarningAt;
    /// <summary>
    /// TimeSpan.Zero until the first configuration change, so until then every CheckLicense inside
    /// the warning window logs again.
    /// </summary>
    private TimeSpan _warningInterval;
    private readonly IInstallDateProvider _installDateProvider;
    /// <summary>
    /// Used as the named-options key for OptionsManager.Get and as the prefix of log messages.
    /// </summary>
    private readonly string _licenseType;

    public LicenseManagerBase(
        IOptionsManager<LicenseConfigurationOptions> optionsManager,
        ILogger<LicenseManagerBase<T>> logger,
        IInstallDateProvider installDateProvider, 
        string licenseType)
    {
        _licenseType = licenseType;
        _installDateProvider = installDateProvider;
        _lastWarningAt = DateTime.MinValue;
        OptionsManager = optionsManager;
        Logger = logger;
        OptionsManager.RegisterCallback(OnConfigurationChangeCallback);
        // Runs in the constructor, so if no valid serial is configured and the install-date file
        // is missing, FileNotFoundException escapes construction.
        ValidateLicense();
    }
    /// <summary>Проверяет наличие лицензии или временной лицензии.</summary>
    private Result<Unit, string> ValidateLicense()
    {
        var options = OptionsManager.Get(_licenseType);
        bool isValidLicenseSet = LicenseInfoBase<T>.TryParseAndVerifyLicense(options.Serial, options.Organization, out T licenseInfo);
        Logger.LogDebug("{licenseType}. Проверка лицензии ({org}) завершена. Лицензия {isValid}.", 
                        _licenseType, options.Organization, isValidLicenseSet ? "действительна" : "недействительна");

        if (isValidLicenseSet)
        {
            Logger.LogDebug("{licenseType}. Введённая лицензия ({org}) дейстивтельна.",
                            _licenseType, options.Organization);
            LicenseInfo = licenseInfo;
            IsValid = isValidLicenseSet;
            return Result.Ok<Unit, string>(default(Unit));
        }

        Logger.LogDebug("{licenseType}. Введённая лицензия отсутствует или недействительна. Производится проверка временной лицензии.",
                        _licenseType);
        // Only reached when the serial fails, so a valid serial never touches the install date.
        var installDate = _installDateProvider.GetInstallDate();
        bool isValidTrialSet = LicenseInfoBase<T>.TryParseTrialLicense(installDate, out T trialInfo);
        
        if (isValidTrialSet)
        {
            Logger.LogDebug("{licenseType}. Временная лицензия дейстивтельна.",
                            _licenseType);
            LicenseInfo = trialInfo;
            IsValid = isValidTrialSet;
            return Result.Ok<Unit, string>(default(Unit));
        }
        // When both fail, the stored info is the failed serial parse rather than the trial, so
        // GetLicenseText and IsEntered report on the serial.
        LicenseInfo = licenseInfo;
        IsValid = isValidTrialSet;
        Logger.LogDebug("{licenseType}. Временная лицензия истекла.",
                        _licenseType);
        return Result.Err<Unit, string>(
            "Введённая лицензия отсутствует или недействительна. Временная лицензия истекла. Отсутствует подходящая лицензия.");
    }

    private void OnConfigurationChangeCallback(LicenseConfigurationOptions newOptions)
    {
        ValidateLicense();
        // A WarningIntervalDays of 0 makes warnings repeat on every check.
        _warningInterval = TimeSpan.FromDays(newOptions.WarningIntervalDays);
    }

    public bool CheckLicense()
    {
        if (!IsValid)
        {
            return false;
        }

        // Checked against local time on each call, so a license becomes invalid once its expiry
        // passes, without any configuration change.
        IsValid = LicenseInfo.ExpireDate > DateTime.Now;

        WarnIfValidAndExpiresSoon();
        return IsValid;
    }

    public string GetLicenseText()
    {
        return LicenseInfo.GetLicenseText();
    }

    public string GetLicenseAdditionalInfo()
    {
        return LicenseInfo.GetAdditionalInfo();
    }

    public bool IsTrial()
    {
        return LicenseInfo.IsTrial;
    }

    public bool IsEntered()
    {
        // False when the stored info has the Unknown state, which TryParseAndVerifyLicense sets
        // for an empty serial.
        return !LicenseInfo.State.StateHasFlag(LicenseState.Unknown);
    }

    private void WarnIfValidAndExpiresSoon()
    {
        if (ValidAndExpiresSoon() && AtLeastIntervalHasPassed())
        {
            Logger.LogDebug("{licenseType}. Лицензия истекает {@expires}.",
                            _licenseType, LicenseInfo.ExpireDate);
            Logger.LogWarning("Лицензия истекает {@expires}.", LicenseInfo.ExpireDate);
            _lastWarningAt = DateTime.Now;
        }
    }

    /// <summary>
    /// Strictly later than the last warning plus the interval. The first call passes, because
    /// _lastWarningAt starts at MinValue.
    /// </summary>
    private bool AtLeastIntervalHasPassed() => DateTime.Now > _lastWarningAt + _warningInterval;

    private bool ValidAndExpiresSoon()
    {
        var options = OptionsManager.Get(_licenseType);
        if (IsValid)
        {
            // True once expiry minus WarnBeforeMonths is in the past; with 3 months configured, a
            // license expiring in 2 months qualifies.
            return LicenseInfo.ExpireDate.AddMonths(-options.WarnBeforeMonths) < DateTime.Now;
        }

        return false;
    }
}
