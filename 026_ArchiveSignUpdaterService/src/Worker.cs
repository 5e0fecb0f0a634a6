/*
 * Runs signature maintenance as a hosted background service. Each Run first resets containers from
 * Enhancing back to Completed. It then starts one expiration-check loop and the configured numbers
 * of loops that enhance Completed and Uploaded containers, all sharing one cancellation token.
 * Option changes arrive through IOptionsMonitor, are debounced, and are validated and applied by
 * Restart. A change in thread counts cancels the token, so ExecuteAsync starts Run again with new
 * loops. Other changes reach the running loops because they read _options on every pass.
 */
#region

using Archive.BL.DocumentLogic;
using Archive.Configuration.Options;
using static Archive.Enums.DocumentEnums;
using Archive.Logger.TimeTracer;
using Archive.SignUpdaterService.Logging;
using Microsoft.Extensions.Options;
using NortaVio.Archive.Base;

#endregion

namespace Archive.SignUpdaterService;

public class Worker : BackgroundService, IDisposable
{
    private readonly IWorkerLogger _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly ITimeTracer _timeTracer;
    private readonly IOptionsMonitor<SignatureEnhancementOptions> _optionsMonitor;
    private readonly IDisposable _onChangeCallback;
    /// <summary>
    /// Replaced on each thread-count restart; ExecuteAsync and the shutdown registration both read
    /// this field, so they use the source current at that moment.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// The running loops read this on every pass, so swapping the reference is how changes that
    /// don't need a restart reach them.
    /// </summary>
    private SignatureEnhancementOptions _options;
    private const int DebounceDelayMs = 300;

    public int NumberOfThreads { get; private set; }

    public Worker(
        IServiceProvider serviceProvider,
        IWorkerLogger logger,
        ITimeTracerFactory timeTracerFactory,
        IOptionsMonitor<SignatureEnhancementOptions> optionsMonitor
    )
    {
        _serviceProvider = serviceProvider;
        _logger = logger;
        _optionsMonitor = optionsMonitor;

        _options = _optionsMonitor.CurrentValue;
        var validationResult = _options.Validate();
        // Invalid options at construction stop the host from creating the worker, before any token
        // source or change subscription exists.
        if (validationResult.IsErr)
        {
            throw new InvalidOperationException($"Invalid options. Details: {validationResult.Error}");
        }

        _timeTracer = timeTracerFactory.Create("Worker");
        _cancellationTokenSource = new CancellationTokenSource();

        // A burst of change notifications collapses into one reload with the last options, fired
        // 300 ms after the final notification.
        var debouncedCallback = Debounce<SignatureEnhancementOptions>(
            async x => await ConfigurationChangeCallback(x),
            DebounceDelayMs
        );

        _onChangeCallback = _optionsMonitor.OnChange(newOptions =>
            {
                _logger.DebugConfigurationChangeDetected(SignatureEnhancementOptions.Name);
                debouncedCallback(newOptions);
            }
        );
    }

    private async Task ConfigurationChangeCallback(SignatureEnhancementOptions newOptions)
    {
        using var loggingFunctionScope = _logger.BeginFunctionScope(nameof(ConfigurationChangeCallback));
        _logger.DebugFunctionBegin(nameof(ConfigurationChangeCallback));
        _logger.DebugParameterReceived(nameof(newOptions), newOptions.ToString()!);
        // Uses the == operator of SignatureEnhancementOptions; equal options skip Restart
        // entirely.
        if (_options == newOptions)
        {
            _logger.DebugNoConfigurationChanges(SignatureEnhancementOptions.Name);
            _logger.DebugSkippingConfigurationReload(SignatureEnhancementOptions.Name);
            return;
        }

        _logger.WarningConfigurationChangeDetected(SignatureEnhancementOptions.Name);
        _logger.DebugFunctionEnd(nameof(ConfigurationChangeCallback));

        _logger.InformationConfigurationReloadBegin(SignatureEnhancementOptions.Name);
        // Restart validates again, so an invalid new configuration is logged and ignored instead
        // of thrown.
        await Restart(newOptions);
    }

    /// <summary>
    /// Returns a wrapper that runs act only for the latest call within delayMs. Each call
    /// increments a shared counter and keeps its own value, and after the delay it fires only if no
    /// later call has incremented it. Example: calls at 0, 100 and 200 ms get 1, 2 and 3; the first
    /// two see 3 when their delays end and do nothing, and the third fires at about 500 ms.
    /// </summary>
    private static Action<T> Debounce<T>(Action<T> act, int delayMs)
    {
        var oldState = 0;
        return (arg) =>
        {
            var currentState = Interlocked.Increment(ref oldState);
            // The delay is not awaited, so the wrapper returns at once and act runs in a
            // continuation.
            Task.Delay(delayMs).ContinueWith(task =>
                {
                    if (oldState == currentState)
                    {
                        act(arg);
                    }

                    task.Dispose();
                }
            );
        };
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        using var loggingFunctionScope = _logger.BeginFunctionScope(nameof(ExecuteAsync));

        _logger.DebugFunctionBegin(nameof(ExecuteAsync));
        _logger.DebugFunctionEnd(nameof(ExecuteAsync));

        // Stopping the host cancels the loops that run at the time.
        stoppingToken.Register(() => _cancellationTokenSource.Cancel());
        // On first start, invalid options throw here and end ExecuteAsync before any loop runs.
        await Restart(_options, firstStart: true);
        // The host awaits the loops; a reload cancels them and they start again here with the new options.
        while (!stoppingToken.IsCancellationRequested)
            await Run(_cancellationTokenSource.Token);
    }

    /// <summary>
    /// Applies validated options. On a later change, invalid options keep the current ones.
    /// Unchanged thread counts only swap _options. Changed counts swap it and cancel the current
    /// token, so the running Run returns and ExecuteAsync starts a new one sized by the new counts.
    /// </summary>
    private async Task Restart(SignatureEnhancementOptions newOptions, bool firstStart = false)
    {
        using var loggingOptionsScope = _logger.BeginOptionsScope(SignatureEnhancementOptions.Name);
        _logger.DebugOptionsBegin(SignatureEnhancementOptions.Name);

        using var loggingFunctionScope = _logger.BeginFunctionScope(nameof(Restart));
        _logger.DebugFunctionBegin(nameof(Restart));

        var validationResult = newOptions.Validate();
        if (validationResult.IsErr)
        {
            if (firstStart)
            {
                _logger.ErrorInvalidOptions(SignatureEnhancementOptions.Name, validationResult.Error, _options.ToString()!);
                throw new InvalidOperationException($"Invalid options: {validationResult.Error}"); 
            }

            _logger.ErrorInvalidNewOptionsFallback(SignatureEnhancementOptions.Name, validationResult.Error, newOptions.ToString()!, _options.ToString()!);
            return;
        }

        if (!firstStart)
        {
            if (!ShouldRestart(_options, newOptions))
            {
                _logger.DebugFunctionEnd(nameof(Restart));
                _logger.InformationConfigurationReloadEnd(SignatureEnhancementOptions.Name);
                _options = newOptions;
                return;
            }

            _options = newOptions;
            // Options are swapped before cancelling, so the loops that ExecuteAsync starts next
            // size themselves from the new values.
            await RenewCancellationTokenSource();
        }

        _options = newOptions;

        _logger.DebugFunctionEnd(nameof(Restart));
        _logger.InformationConfigurationReloadEnd(SignatureEnhancementOptions.Name);

        _logger.DebugOptionsEnd(SignatureEnhancementOptions.Name);
    }

    private async Task RenewCancellationTokenSource()
    {
        using var loggingFunctionScope = _logger.BeginFunctionScope(nameof(RenewCancellationTokenSource));
        _logger.DebugFunctionBegin(nameof(RenewCancellationTokenSource));

        // The new source is stored before the old one is cancelled, so when the cancelled Run
        // returns, ExecuteAsync reads a live token and not the cancelled one.
        var oldCancellationTokenSource = _cancellationTokenSource;
        _cancellationTokenSource = new CancellationTokenSource();
        await oldCancellationTokenSource.CancelAsync();
        oldCancellationTokenSource.Dispose();

        _logger.DebugFunctionEnd(nameof(RenewCancellationTokenSource));
    }

    /// <summary>
    /// Only the two thread counts need new loops; delays, batch sizes and expiration limits are
    /// read live by the running loops.
    /// </summary>
    private static bool ShouldRestart(SignatureEnhancementOptions oldOptions, SignatureEnhancementOptions newOptions)
    {
        return (oldOptions.NumberOfThreadsForExistingDocuments !=
                newOptions.NumberOfThreadsForExistingDocuments) ||
               (oldOptions.NumberOfThreadsForIncomingDocuments !=
                newOptions.NumberOfThreadsForIncomingDocuments);
    }

    private async Task Run(CancellationToken stoppingToken)
    {
        using var loggingFunctionScope = _logger.BeginFunctionScope(nameof(Run));
        _logger.DebugFunctionBegin(nameof(Run));

        try
        {
            // A fresh scope per Run gives the reset its own scoped manager, disposed before the
            // loops start.
            using var scope = _serviceProvider.CreateScope();
            var signatureEnhancementManager = scope.ServiceProvider.GetRequiredService<ISignatureEnhancementManager>();
            // Containers still marked Enhancing are set back to Completed, where the Completed
            // enhancement loops pick them up again.
            _logger.InformationContainerResetBegin(ContainerStatus.Enhancing, ContainerStatus.Completed);
            await signatureEnhancementManager.ResetContainers(
                ContainerStatus.Enhancing,
                ContainerStatus.Completed
            );
            _logger.InformationContainerResetEnd(ContainerStatus.Enhancing, ContainerStatus.Completed);
        }
        catch (OperationCanceledException ex)
        {
            _logger.InformationApplicationReloadRequested(ex.Message);
            _logger.DebugFunctionEnd(nameof(Run));
        }
        catch (Exception ex)
        {
            _logger.ErrorGeneric(ex, "Unknown error.");
        }

        // Example: 2 existing and 3 incoming threads give 6 loops; index 0 checks expirations, 1–2
        // enhance Completed containers and 3–5 enhance Uploaded ones.
        NumberOfThreads = _options.NumberOfThreadsForExistingDocuments +
                          _options.NumberOfThreadsForIncomingDocuments + 1;

        // Select is lazy; Task.WhenAll below enumerates it, and that starts every loop.
        var loops = Enumerable.Range(0, NumberOfThreads).Select(async i =>
            {
                // The checker waits NumberOfSecondsToWaitExpirationCheck seconds between passes,
                // converted to milliseconds (60 gives 60000).
                if (i == 0)
                    await Spawn(
                        async () => { await CheckSignatures(stoppingToken); },
                        () => _options.NumberOfSecondsToWaitExpirationCheck * 1000,
                        stoppingToken);
                if (i >= 1 && i <= _options.NumberOfThreadsForExistingDocuments)
                    await Spawn(
                        async () =>
                        {
                            await EnhanceSignatures(ContainerStatus.Completed,
                                _options.NumberOfExistingDocuments, stoppingToken);
                        },
                        () => _options.ExistingThreadDelayMs,
                        stoppingToken);
                if (i >= _options.NumberOfThreadsForExistingDocuments + 1 && i < NumberOfThreads)
                    await Spawn(
                        async () =>
                        {
                            await EnhanceSignatures(ContainerStatus.Uploaded, _options.NumberOfIncomingDocuments,
                                stoppingToken);
                        },
                        () => _options.IncomingThreadDelayMs,
                        stoppingToken);
            }
        );

        try
        {
            // Returns when every loop has ended; the loops exit once the token is cancelled by a
            // reload or by shutdown.
            await Task.WhenAll(loops);
        }
        catch (OperationCanceledException ex)
        {
            _logger.InformationApplicationReloadRequested(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.ErrorGeneric(ex, "Unknown error.");
        }
    }

    /// <summary>
    /// Repeats doAction and then waits getDelayMs() until the token is cancelled. A cancellation
    /// inside the try is logged, and the loop condition then ends the loop. Any other failure is
    /// logged and followed by an ErrorDelayMs wait outside the try, so a cancellation during that
    /// wait leaves Spawn with an OperationCanceledException for Run to catch.
    /// </summary>
    private async Task Spawn(Func<Task> doAction, Func<int> getDelayMs,
        CancellationToken stoppingToken)
    {
        using var loggingFunctionScope = _logger.BeginFunctionScope(nameof(Spawn));
        _logger.DebugFunctionBegin(nameof(Spawn));

        while (!stoppingToken.IsCancellationRequested)
            try
            {
                await doAction.Invoke();
                // The delay is read on each pass, so new delay options apply without a restart.
                await Task.Delay(getDelayMs.Invoke(), stoppingToken);
            }
            catch (OperationCanceledException ex)
            {
                _logger.InformationApplicationReloadRequested(ex.Message);
                _logger.DebugFunctionEnd(nameof(Spawn));
            }
            catch (Exception ex)
            {
                _logger.ErrorGeneric(ex, "Unknown error.");
                await Task.Delay(_options.ErrorDelayMs, stoppingToken);
            }
    }

    async Task CheckSignatures(CancellationToken c)
    {
        using var loggingFunctionScope = _logger.BeginFunctionScope(nameof(CheckSignatures));
        _logger.DebugFunctionBegin(nameof(CheckSignatures));

        var sw = System.Diagnostics.Stopwatch.StartNew();
        using var scope = _serviceProvider.CreateScope();
        // Resolved from a new scope on each pass, so each call gets fresh scoped services.
        var signatureEnhancementManager = scope.ServiceProvider.GetService<ISignatureEnhancementManager>();
        // This call does not receive the token, so a reload waits for it to finish before the
        // checker loop sees the cancellation.
        await signatureEnhancementManager!.UpdateContainerStatusAsync(
            _options.NumberOfDaysBeforeExpirationDate,
            _options.NumberOfArchiveExpirationDocuments);
        _timeTracer.Log(nameof(signatureEnhancementManager.UpdateContainerStatusAsync), sw.Elapsed);

        _logger.DebugFunctionEnd(nameof(CheckSignatures), sw.ElapsedMilliseconds);
    }

    async Task EnhanceSignatures(ContainerStatus triggerStatus, int numberOfContainers,
        CancellationToken cancellationToken)
    {
        using var loggingFunctionScope = _logger.BeginFunctionScope(nameof(EnhanceSignatures));
        _logger.DebugFunctionBegin(nameof(EnhanceSignatures));

        var sw = System.Diagnostics.Stopwatch.StartNew();
        using var scope = _serviceProvider.CreateScope();
        var signatureEnhancementManager = scope.ServiceProvider.GetService<ISignatureEnhancementManager>();
        // Passes the batch size, the status to work on and the token, so a reload or shutdown can
        // interrupt the pass.
        await signatureEnhancementManager!.EnhanceSignaturesAsync(numberOfContainers, triggerStatus,
            cancellationToken);
        _timeTracer.Log($"{nameof(signatureEnhancementManager.EnhanceSignaturesAsync)}-Incoming", sw.Elapsed);

        _logger.DebugFunctionEnd(nameof(EnhanceSignatures));
    }

    /// <summary>
    /// Stops further change notifications, then disposes the current token source and the base
    /// service.
    /// </summary>
    void IDisposable.Dispose()
    {
        GC.SuppressFinalize(this);
        _onChangeCallback.Dispose();
        _cancellationTokenSource.Dispose();
        base.Dispose();
    }
}
