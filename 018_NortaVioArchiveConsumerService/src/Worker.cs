/*
 * Runs as a hosted background service that sets up the queue consumers once at startup and then
 * idles until the host stops. A setup error is logged and rethrown, so ExecuteAsync ends faulted;
 * otherwise message handling happens inside the consumers.
 */
using Archive.Services.MessageBroker.Consumer;
using NortaVio.Archive.Base;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.Archive.Consumer.Service;

public class Worker : BackgroundService
{
    private const int Second = 1000;
    private const int Minute = 60 * Second;

    private readonly Microsoft.Extensions.Logging.ILogger<Worker> _logger;
    private readonly IConsumerManager _consumers;

    public Worker(Microsoft.Extensions.Logging.ILogger<Worker> logger, IConsumerManager consumerManager)
    {
        _logger = logger;
        _consumers = consumerManager;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        switch (_consumers.Setup(stoppingToken))
        {
            // The property pattern matches only a failed setup; a successful result falls through
            // to the idle loop.
            case { IsErr: true, Error: var error }:
                _logger.LogError("Не удалось настроить consumer. Подробности: {errorMessage}", error);
                throw new Exception(error);
        }

        while (!stoppingToken.IsCancellationRequested)
        {
            // When the host stops, the token makes Task.Delay throw, which ends the loop before
            // the while condition is checked again.
            await Task.Delay(5 * Minute, stoppingToken);
        }
    }
}
