/*
 * Implements the options-manager logger with source-generated LoggerMessage methods. Each method
 * has a fixed event id, level and template, and carries the options name as a structured field.
 * BeginOptionsScope is the only hand-written member and uses a cached scope delegate. Event ids
 * are grouped by level: 4096–4102 debug, 8192–8195 information, 12288 warning, 16384–16385 error.
 */
using Archive.Logger;
using Microsoft.Extensions.Logging;

namespace NortaVio.Archive.Configuration.Management.Logging;

/// <summary>
///     The logger.
/// </summary>
public partial class OptionsManagerLogger<TOptions>
    : BaseLogger<OptionsManagerLogger<TOptions>>, IOptionsManagerLogger<TOptions>
{
    /// <summary>
    /// The scope is defined once per closed generic type, so its template is parsed a single time.
    /// The options name is stored under the "function" key.
    /// </summary>
    private static readonly Func<ILogger, string, IDisposable> s_optionsScope =
        LoggerMessage.DefineScope<string>("{function}");

    /// <summary>
    /// A separate typed copy is kept because the scope delegate needs the ILogger passed in
    /// directly.
    /// </summary>
    private readonly ILogger<OptionsManagerLogger<TOptions>> _logger;

    /// <inheritdoc />
    public OptionsManagerLogger(ILogger<OptionsManagerLogger<TOptions>> logger) : base(logger)
    {
        _logger = logger;
    }
    
    /// <summary>
    /// The returned handle ends the scope when disposed, so callers wrap it in a using block and
    /// entries logged inside it carry the options name.
    /// </summary>
    public IDisposable BeginOptionsScope(string optionsName)
    {
        return s_optionsScope(_logger, optionsName);
    }

    /// <summary>
    /// The body of each partial method is produced by the LoggerMessage source generator from the
    /// attribute.
    /// </summary>
    [LoggerMessage(
        EventId = 4096,
        Level = LogLevel.Debug,
        Message = "Configuration did not change for options {optionsName}.")]
    public partial void DebugNoConfigurationChanges(string optionsName);
    
    [LoggerMessage(
        EventId = 4097,
        Level = LogLevel.Debug,
        Message = "Skipping configuration reload for options {optionsName}.")]
    public partial void DebugSkippingConfigurationReload(string optionsName);
    
    [LoggerMessage(
        EventId = 4098,
        Level = LogLevel.Debug,
        Message = "Filesystem configuration change event detected for file containing options {optionsName}.")]
    public partial void DebugConfigurationChangeDetected(string optionsName);
    
    [LoggerMessage(
        EventId = 4099,
        Level = LogLevel.Debug,
        Message = "Begin processing options {optionsName}.")]
    public partial void DebugOptionsBegin(string optionsName);
    
    [LoggerMessage(
        EventId = 4100,
        Level = LogLevel.Debug,
        Message = "End processing options {optionsName}.")]
    public partial void DebugOptionsEnd(string optionsName);
    
    [LoggerMessage(
        EventId = 4101,
        Level = LogLevel.Debug,
        Message = "Begin retrieving options {optionsName}.")]
    public partial void DebugOptionsGetBegin(string optionsName);
    
    [LoggerMessage(
        EventId = 4102,
        Level = LogLevel.Debug,
        Message = "End retrieving options {optionsName}.")]
    public partial void DebugOptionsGetEnd(string optionsName);
    
    /// <summary>
    /// This is the only warning-level event, so a detected change shows at Warning even when debug
    /// output is off.
    /// </summary>
    [LoggerMessage(
        EventId = 12288,
        Level = LogLevel.Warning,
        Message = "Configuration change detected for options {optionsName}.")]
    public partial void WarningConfigurationChangeDetected(string optionsName);
    
    [LoggerMessage(
        EventId = 8192,
        Level = LogLevel.Information,
        Message = "Begin reload configuration for options {optionsName}.")]
    public partial void InformationConfigurationReloadBegin(string optionsName);
    
    [LoggerMessage(
        EventId = 8193,
        Level = LogLevel.Information,
        Message = "End reload configuration for options {optionsName}.")]
    public partial void InformationConfigurationReloadEnd(string optionsName);
    
    /// <summary>
    /// It has the same text as DebugNoConfigurationChanges, and only the level and event id differ,
    /// so filtering by id tells the two apart.
    /// </summary>
    [LoggerMessage(
        EventId = 8194,
        Level = LogLevel.Information,
        Message = "Configuration did not change for options {optionsName}.")]
    public partial void InformationNoConfigurationChanges(string optionsName);
    
    [LoggerMessage(
        EventId = 8195,
        Level = LogLevel.Information,
        Message = "Skipping configuration reload for options {optionsName}.")]
    public partial void InformationSkippingConfigurationReload(string optionsName);
    
    /// <summary>
    /// Placeholders bind to parameters by name, not by position. Here newOptions appears before
    /// errorMessage in the text even though the parameter order differs.
    /// </summary>
    [LoggerMessage(
        EventId = 16384,
        Level = LogLevel.Error,
        Message = "Invalid new options passed for options {optionsName}: {newOptions}. Error message: {errorMessage} Fallback to last valid options: {oldOptions}.")]
    public partial void ErrorInvalidNewOptionsFallback(
        string optionsName, string errorMessage, string newOptions, string oldOptions);
    
    /// <summary>
    /// The {options} placeholder appears before {errorMessage}, while the parameters list
    /// errorMessage first. This is valid because binding is by name.
    /// </summary>
    [LoggerMessage(
        EventId = 16385,
        Level = LogLevel.Error,
        Message = "Invalid options passed for options {optionsName}: {options}. Error message: {errorMessage}")]
    public partial void ErrorInvalidOptions(string optionsName, string errorMessage, string options);
}
