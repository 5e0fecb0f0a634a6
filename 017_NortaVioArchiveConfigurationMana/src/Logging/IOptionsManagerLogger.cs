/*
 * Declares the logging contract for an options manager of one options type. It has a scope keyed
 * by options name, begin and end markers for processing and retrieval, debug and information pairs
 * for the no-change and skipped-reload events, change-detected events at debug and warning level,
 * and two errors for invalid options.
 */
using Archive.Logger;

namespace NortaVio.Archive.Configuration.Management.Logging;

/// <summary>
///     The logger.
/// </summary>
public interface IOptionsManagerLogger<TOptions> : IBaseLogger
{
    IDisposable BeginOptionsScope(string optionsName);
    
    void DebugOptionsBegin(string optionsName);
    
    void DebugOptionsEnd(string optionsName);
    
    void DebugOptionsGetBegin(string optionsName);
    
    void DebugOptionsGetEnd(string optionsName);
    
    void DebugConfigurationChangeDetected(string optionsName);
    
    void DebugNoConfigurationChanges(string optionsName);
    
    void DebugSkippingConfigurationReload(string optionsName);
    
    void InformationConfigurationReloadBegin(string optionsName);

    void InformationConfigurationReloadEnd(string optionsName);

    void InformationNoConfigurationChanges(string optionsName);

    void InformationSkippingConfigurationReload(string optionsName);

    void WarningConfigurationChangeDetected(string optionsName);
    
    void ErrorInvalidOptions(string optionsName, string errorMessage, string options);

    /// <summary>
    /// Takes the rejected and the retained options as strings, so one entry shows both sides of the
    /// fallback.
    /// </summary>
    void ErrorInvalidNewOptionsFallback(
        string optionsName, string errorMessage, string newOptions, string oldOptions);
}
