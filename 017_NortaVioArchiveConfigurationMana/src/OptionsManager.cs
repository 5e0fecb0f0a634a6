/*
 * Wraps an IOptionsMonitor for options that are value objects, validatable and named. It keeps a
 * per-name options dictionary, at most one change callback, and a change-subscription handle that
 * Dispose releases. Debounce turns a two-argument action into one that runs only after calls stop
 * for a given delay.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Archive.Configuration.Options;
using NortaVio.Archive.Base;
using NortaVio.Archive.Configuration.Management.Logging;
using Microsoft.Extensions.Options;

namespace NortaVio.Archive.Configuration.Management;

/// <summary>
///     Менеджер настроек.
/// </summary>
/// <typeparam name="TOptions">
///     Настройки.
/// </typeparam>
public partial class OptionsManager<TOptions> : IOptionsManager<TOptions>, IDisposable
    where TOptions : ValueObject, IValidatableOptions, IOptionsWithName
{
    private const int DebounceDelayMs = 300;

    private readonly IOptionsMonitor<TOptions> _optionsMonitor;
    private readonly IDisposable _onChangeCallback;
    private readonly IOptionsManagerLogger<TOptions> _logger;

    /// <summary>
    /// Holds None until RegisterCallback runs. A later registration replaces the earlier one
    /// instead of adding to it.
    /// </summary>
    private Option<Action<TOptions>> _callback = Option<Action<TOptions>>.None;

    private readonly Dictionary<string, TOptions> _options = new();

    /// <inheritdoc />
    public void RegisterCallback(Action<TOptions> callback)
    {
        _callback = Option.Some<Action<TOptions>>(callback);
    }
    
    /// <inheritdoc />
    public virtual TOptions Get() => Get(Options.DefaultName);

    /// <summary>
    ///     Возвращает обертку действия, вызывающую это действия только после указанного время бездействия.
    /// </summary>
    /// <param name="act">
    ///     Действие.
    /// </param>
    /// <param name="delayMs">
    ///     Задержка.
    /// </param>
    /// <typeparam name="T">
    ///     Тип первого параметра.
    /// </typeparam>
    /// <typeparam name="V">
    ///     Тип второго парамера.
    /// </typeparam>
    protected Action<T, V> Debounce<T, V>(Action<T, V> act, int delayMs)
    {
        using var _ = _logger.BeginFunctionScope(nameof(Debounce));

        _logger.DebugFunctionBegin(nameof(Debounce));

        // The counter is captured by the returned closure, so all calls to one debounced action
        // share it.
        var oldState = 0;

        _logger.DebugFunctionEnd(nameof(Debounce));

        return (arg1, arg2) =>
        {
            // Each call takes a new ticket. For example, with a 300 ms delay and calls at 0 and
            // 100 ms, the tickets are 1 and 2. At 300 ms the first sees 2 and skips, and at 400 ms
            // the second matches and runs.
            var currentState = Interlocked.Increment(ref oldState);

            Task.Delay(delayMs).ContinueWith(task =>
            {
                if (oldState == currentState)
                {
                    act.Invoke(arg1, arg2);
                }

                task.Dispose();
            });
        };
    }

    /// <inheritdoc />
    public void Dispose()
    {
        GC.SuppressFinalize(this);

        // Releases the monitor change subscription so no further change notifications reach this
        // instance.
        _onChangeCallback.Dispose();
    }
}
