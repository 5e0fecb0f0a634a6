/*
 * The part of OptionsManager that reads options by name and reloads them when the configuration
 * changes: a change is debounced, compared with the last valid options (ValueObject equality),
 * validated, stored, and then passed to the registered callback. Invalid new options are logged
 * and the last valid ones stay in use.
 */
using Archive.Configuration.Options;
using NortaVio.Archive.Configuration.Management.Logging;
using Microsoft.Extensions.Options;

namespace NortaVio.Archive.Configuration.Management;

public partial class OptionsManager<TOptions>
{
    public OptionsManager(IOptionsMonitor<TOptions> optionsMonitor, IOptionsManagerLogger<TOptions> logger)
    {
        _optionsMonitor = optionsMonitor;
        _logger = logger;

        var reload = Debounce<TOptions, string>(Reload, DebounceDelayMs);
        _onChangeCallback = _optionsMonitor.OnChange((options, name) =>
        {
            name ??= Options.DefaultName;
            // One monitor serves every manager of this options type; only names this manager has
            // handed out are followed.
            lock (_options)
            {
                if (!_options.ContainsKey(name))
                    return;
            }

            _logger.DebugConfigurationChangeDetected(TOptions.Name);
            reload(options, name);
        });
    }

    /// <inheritdoc />
    public virtual TOptions Get(string name)
    {
        using var _ = _logger.BeginOptionsScope(TOptions.Name);
        _logger.DebugOptionsGetBegin(TOptions.Name);

        TOptions options;
        lock (_options)
        {
            if (!_options.TryGetValue(name, out options))
            {
                options = _optionsMonitor.Get(name);
                var validationResult = options.Validate();
                if (validationResult.IsErr)
                {
                    _logger.ErrorInvalidOptions(TOptions.Name, validationResult.Error, options.ToString());
                    throw new InvalidOperationException($"Invalid options {TOptions.Name}: {validationResult.Error}");
                }

                _options[name] = options;
            }
        }

        _logger.DebugOptionsGetEnd(TOptions.Name);
        return options;
    }

    private void Reload(TOptions newOptions, string name)
    {
        using var _ = _logger.BeginOptionsScope(TOptions.Name);
        _logger.DebugOptionsBegin(TOptions.Name);

        TOptions oldOptions;
        lock (_options)
        {
            _options.TryGetValue(name, out oldOptions);
        }

        if (oldOptions == newOptions)
        {
            _logger.DebugNoConfigurationChanges(TOptions.Name);
            _logger.DebugSkippingConfigurationReload(TOptions.Name);
            _logger.DebugOptionsEnd(TOptions.Name);
            return;
        }

        _logger.WarningConfigurationChangeDetected(TOptions.Name);
        _logger.InformationConfigurationReloadBegin(TOptions.Name);

        var validationResult = newOptions.Validate();
        if (validationResult.IsErr)
        {
            _logger.ErrorInvalidNewOptionsFallback(TOptions.Name, validationResult.Error,
                newOptions.ToString(), oldOptions?.ToString());
            _logger.DebugOptionsEnd(TOptions.Name);
            return;
        }

        lock (_options)
        {
            _options[name] = newOptions;
        }

        if (_callback.HasValue)
        {
            _callback.Value.Invoke(newOptions);
        }

        _logger.InformationConfigurationReloadEnd(TOptions.Name);
        _logger.DebugOptionsEnd(TOptions.Name);
    }
}
