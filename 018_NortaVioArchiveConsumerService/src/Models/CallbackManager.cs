/*
 * Maps each consumer type to an async message handler and returns it wrapped in a Result, so an
 * unknown type yields an error text instead of a delegate. Each handler receives the consumer, the
 * raw message and a cancellation token, and reports the outcome as an Ok or as an Err carrying a
 * message string. The notification, document and report handlers resolve their business services
 * from a new dependency-injection scope for each message, so scoped services such as repositories
 * live for one message only. The signature and report handlers republish the parsed message
 * through the consumer with a delay when processing throws.
 */
using Archive.BE.RequestModels;
using Archive.BL.Ca.Documents;
using Archive.BL.NotificationLogic;
using Archive.BE.Notifications;
using Archive.DAL.UsersRepository;
using Archive.Services.MessageBroker;
using Archive.Services.MessageBroker.Common;
using Archive.Services.MessageBroker.Consumer;
using NortaVio.Archive.Base;
using NortaVio.Archive.Consumer.Service.Models.Loggers;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Archive.DAL;
using CallbackFunction = System.Func<Archive.Services.MessageBroker.Consumer.IConsumer, Archive.Services.MessageBroker.Consumer.MessageInfo, System.Threading.CancellationToken, System.Threading.Tasks.Task<NortaVio.Archive.Base.Result<NortaVio.Archive.Base.Unit, string>>>;

namespace NortaVio.Archive.Consumer.Service.Models;

public class CallbackManager : ICallbackManager
{
    /// <summary>
    /// Used with plain message templates by the notification, signature and report handlers, while
    /// _logger carries the typed document and report events.
    /// </summary>
    private readonly Microsoft.Extensions.Logging.ILogger _legacyLogger;
    private readonly ICallbackManagerLogger _logger;
    private readonly IServiceProvider _services;
    /// <summary>
    /// Queried for enabled plugins on each signature message, so the set of plugins used can differ
    /// between messages.
    /// </summary>
    private readonly IPluginProvider<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>> _sanConnectorPluginProvider;

    public CallbackManager(ICallbackManagerLogger logger, Microsoft.Extensions.Logging.ILogger<CallbackManager> legacyLogger,
        IServiceProvider services, IPluginProvider<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>> sanConnectorPluginProvider)
    {
        _logger = logger;
        _legacyLogger = legacyLogger;
        _services = services;
        _sanConnectorPluginProvider = sanConnectorPluginProvider;
    }
    /// <summary>
    /// Callers must check the Result before invoking the handler; the discard arm turns any value
    /// not listed, including an undefined numeric enum value, into an Err.
    /// </summary>
    public Result<CallbackFunction, string> Get(ConsumerType consumerType)
    {
        return consumerType switch
        {
            ConsumerType.Notification => Callback(NotificationCallback),
            ConsumerType.Document => Callback(DocumentCallback),
            ConsumerType.Signature => Callback(SignatureCallback),
            ConsumerType.ReportCalculator => Callback(ReportCalculatorCallback),
            _ => Callback($"No callback found for consumer type {consumerType}."),
        };
    }

    private async Task<Result<Unit, string>> NotificationCallback(IConsumer consumer, MessageInfo messageInfo,
        CancellationToken cancellationToken)
    {
        try
        {
            // The scope is disposed when the method returns, after Notify has finished, so
            // services taken from it stay usable for the whole call.
            using var scope = _services.CreateScope();
            var notificationBl = scope.ServiceProvider.GetService<INotificationManager<StatusNotification>>();
            if (notificationBl is null)
            {
                _legacyLogger.LogError("{callbackManager}: Unable to get service {serviceName}.",
                    nameof(CallbackManager), nameof(INotificationManager<StatusNotification>));
                return Err("Unable to get service INotificationManager.");
            }

            var userRepository = scope.ServiceProvider.GetService<IUserRepository>();
            if (userRepository is null)
            {
                _legacyLogger.LogError("{callbackManager}: Unable to get service {serviceName}.",
                    nameof(NotificationCallback), nameof(IUserRepository));
                return Err("Unable to get service INotificationManager.");
            }

            // The content is passed as a string to the notification manager, and the message it
            // returns is then sent through the same consumer that delivered it.
            string message = messageInfo.GetContentString();
            var messageToSend = await notificationBl.DequeueNotification(message);
            await notificationBl.Notify(consumer, messageToSend);
        }
        catch (Exception e)
        {
            // Any exception, from service use, dequeueing or sending, ends in an Err with its
            // message; this handler does not republish.
            _legacyLogger.LogError(e, "Unable to process notification message. Details: {errorMessage}.", e.Message);
            return Err(e.Message);
        }
        return Ok();
    }
    private async Task<Result<Unit, string>> DocumentCallback(IConsumer consumer, MessageInfo messageInfo,
        CancellationToken cancellationToken)
    {
        // A new Guid per message gives all log entries of this call a shared correlation value;
        // the scope closes at method exit, after the finally block.
        using var callbackEventScope = _logger.BeginDocumentCallbackScope(Guid.NewGuid());

        _logger.DebugDocumentMessageRecieved(messageInfo.Content.Length);

        _logger.DebugDocumentProcessBegin();
        // Declared outside the try so the finally block can dispose them; they stay null when the
        // method returns before they are opened.
        IDisposable? containerLoggerScope = null;
        IDisposable? pluginLoggerScope = null;
        try
        {
            using var scope = _services.CreateScope();

            _logger.DebugDocumentServiceSetupBegin();
            var processor = scope.ServiceProvider.GetService<IDocumentQueueProcessor>();
            if (processor is null)
            {
                _logger.ErrorDocumentServiceSetup();
                return Err("Не удалось настроить службу IDocumentQueueProcessor.");
            }
            _logger.DebugDocumentServiceSetupEnd();

            _logger.DebugDocumentMessageDeserializationBegin();
            // A null result and a JsonException thrown here take separate paths: the first returns
            // at once, the second reaches the JsonException catch below.
            var message = messageInfo.Deserialize<SaveDocumentRequestQueueMessage>();
            if (message is null)
            {
                _logger.ErrorDocumentDeserialization();
                return Err("Не удалось десериализовать JSON с подписанным документом.");
            }
            _logger.DebugDocumentMessageDeserializationEnd(message.Request.ContainerId, message.Request.PluginName, message.Request.Content.Length);

            containerLoggerScope = _logger.BeginDocumentCallbackContainerScope(message.Request.ContainerId);
            // The container scope is always opened, the plugin scope only when the request names a
            // plugin.
            if (message.Request.PluginName is not null)
            {
                pluginLoggerScope = _logger.BeginDocumentCallbackPluginScope(message.Request.PluginName);
            }
            _logger.DebugDocumentProcessBegin();
            await processor.ProcessAsync(consumer, message);
            _logger.DebugDocumentProcessEnd();
        }
        catch (JsonException e)
        {
            _logger.ErrorDocumentDeserialization(e, e.Message);
            return Err(e.Message);
        }
        catch (Exception e)
        {
            _logger.ErrorDocumentGeneric(e, e.Message);
            return Err(e.Message);
        }
        finally
        {
            // Runs on every exit from the try, including the early Err returns; the
            // null-conditional calls skip scopes that were never opened.
            containerLoggerScope?.Dispose();
            pluginLoggerScope?.Dispose();
        }
        _logger.DebugDocumentProcessEnd();
        return Ok();
    }
    private async Task<Result<Unit, string>> SignatureCallback(IConsumer consumer, MessageInfo messageInfo,
        CancellationToken cancellationToken)
    {
        _legacyLogger.LogDebug("[signature] Received container message.");

        // message we'll need to send back to queue
        ContainerQueueMessage? containerMessage = null;

        try
        {
            _legacyLogger.LogDebug("[signature] Parsing queue container message.");
            // Deserialize from queue
            containerMessage = messageInfo.Deserialize<ContainerQueueMessage>();
            if (containerMessage is null)
            {
                var message = messageInfo.GetContentString();
                _legacyLogger.LogError("[signature] Unable to deserialize container message got from queue. Message: \"{@message}\".", message);

                return Err("Unable to deserialize container message got from queue.");
            }

            _legacyLogger.LogDebug("[signature] Succesfully parsed container message. Container.Id = {containerId}, Container.Status = {newStatus}, Signatures.Count = {signaturesCount}.", containerMessage.Id, containerMessage.Status, containerMessage.Signatures.Count);

            // get signature plugins
            _legacyLogger.LogDebug("[signature] Trying to get enabled plugins.");
            // A null or empty list only logs a warning and the method returns Ok, so the message
            // counts as handled without any plugin.
            var plugins = _sanConnectorPluginProvider.GetEnabled();

            if (plugins is not null && plugins.Count > 0)
            {
                _legacyLogger.LogDebug("[signature] Found {@count} plugins.", plugins.Count);
                // process plugins
                foreach (var p in plugins)
                {
                    _legacyLogger.LogDebug("[signature] Using plugin \"{@pluginName}\".", p.Configuration.PluginName);

                    var plugin = p.Plugin;
                    var configuration = p.Configuration;

                    _legacyLogger.LogDebug("[signature] Converting message to container.");
                    // Convert queue message to domain entity
                    var (result, error) = containerMessage.ToContainer();
                    if (error is not null)
                    {
                        _legacyLogger.LogError(error, "[signature] Unable to create container from container message. Details: {@errorMessage}", error.Message);

                        return Err($"Unable to convert message to Container. Details: {error.Message}");
                    }

                    _legacyLogger.LogDebug("[signature] Successfully converted message to container.");

                    _legacyLogger.LogDebug("[signature] Invoking plugin processing.");
                    var pluginResult = await plugin.ProcessAsync(result);

                    // A failed plugin result is only logged: the loop goes on to the next plugin
                    // and the method can still return Ok. Only a thrown exception reaches the
                    // catch, and the whole message is then republished, so plugins that already
                    // ran get it again.
                    if (pluginResult.IsFailure)
                    {
                        _legacyLogger.LogError("[signature] Error while using plugin \"{@pluginName}\". Error: {@errorMessage}", configuration.PluginName, pluginResult.Error);
                    }

                    _legacyLogger.LogDebug("[signature] Plugin \"{@pluginName}\" completed.", configuration.PluginName);
                }
            }
            else
            {
                _legacyLogger.LogWarning("[signature] Got message from signatures queue but no plugins are registered.");
            }
        }
        catch (Exception ex)
        {
            _legacyLogger.LogError(ex, "[signature] Unable to process signature. Details: {@errorMessage}", ex.Message);

            _legacyLogger.LogDebug("[signature] Sending message back to queue with delay.");
            // Republishing needs the parsed message; a failed publish is logged, and Err is
            // returned in both cases.
            if (containerMessage is not null)
            {
                var publishResult = consumer.PublishDelayed(containerMessage);
                if (publishResult.IsErr)
                {
                    _legacyLogger.LogError("[signature] Unable to send message back to queue. Details: {@errorMessage}", publishResult.Error);
                }
                else
                {
                    _legacyLogger.LogDebug("[signature] Message successfully sent back to queue with delay.");
                }
            }
            else
            {
                _legacyLogger.LogError("[signature] Unable to send message back to queue because the message could not be parsed.");
            }

            return Err(ex.Message);
        }

        return Ok();
    }

    private async Task<Result<Unit, string>> ReportCalculatorCallback(IConsumer consumer, MessageInfo messageInfo, CancellationToken cancellationToken)
    {
        using var loggingScope = _logger.BeginFunctionScope(nameof(ReportCalculatorCallback));
        var sw = System.Diagnostics.Stopwatch.StartNew();
        _logger.DebugFunctionBegin(nameof(ReportCalculatorCallback));
        _logger.DebugParameterReceived(nameof(messageInfo), messageInfo);

        // The repository comes from a per-message scope, which is disposed when the method
        // returns.
        using var scope = _services.CreateScope();
        var reportRepository = scope.ServiceProvider.GetService<IReportRepository>();
        if (reportRepository is null)
        {
            _legacyLogger.LogError("[report calculator] {callbackManager}: Unable to get service {serviceName}.", nameof(CallbackManager), nameof(IReportRepository));
            // Before returning Err the handler waits the consumer's delay; if the token is
            // cancelled, Task.Delay throws, and that exception leaves this method uncaught.
            var delay = consumer.GetDelay();
            await Task.Delay((int)delay, cancellationToken);
            return Err("Unable to get service INotificationManager.");
        }

        ReportRequestQueueMessage? reportRequest;
        // A deserialization exception returns Err without republishing, since there is no parsed
        // request to send back.
        try
        {
            _logger.DebugGenericMessage("[report calculator] Begin deserialize message.");
            reportRequest = messageInfo.Deserialize<ReportRequestQueueMessage>();
            _logger.DebugValue(nameof(reportRequest), reportRequest);
            _logger.DebugGenericMessage("[report calculator] End deserialize message.");
        }
        catch (Exception e)
        {
            var message = messageInfo.GetContentString();
            _legacyLogger.LogError(e, "[report calculator] Unable to deserialize message. Message: \"{message}\".", message);
            return Err("Unable to deserialize message got from queue.");
        }

        if (reportRequest is null)
        {
            var message = messageInfo.GetContentString();
            _legacyLogger.LogError("[report calculator] Message successfully deserialized, but it is null. Message: \"{message}\".", message);
            return Err("Unable to deserialize message got from queue.");
        }

        try
        {
            // Only the request Id is passed to the calculation, along with the cancellation token.
            await reportRepository.CalculateAsync(reportRequest.Id, cancellationToken);
        }
        catch (Exception e)
        {
            var message = messageInfo.GetContentString();
            _legacyLogger.LogError(e, "[report calculator] Unable to process message {message}. Sending message back to queue.", message);
            // The publish result is not read, so the same Err is returned whether or not the
            // message went back to the queue.
            consumer.PublishDelayed(reportRequest);
            return Err(e.Message);
        }

        // Elapsed time is logged only on the success path; every Err return skips it.
        _logger.DebugFunctionEnd(nameof(ReportCalculatorCallback), sw.ElapsedMilliseconds);
        return Ok();
    }

    /// <summary>
    /// Method groups in Get convert to CallbackFunction and bind to this overload, giving Ok, while
    /// the interpolated string in the discard arm binds to the string overload, giving Err.
    /// </summary>
    static Result<CallbackFunction, string> Callback(CallbackFunction callback)
        => Result.Ok<CallbackFunction, string>(callback);

    static Result<CallbackFunction, string> Callback(string message)
        => Result.Err<CallbackFunction, string>(message);

    /// <summary>
    /// Unit carries no data, so default is the only success value needed.
    /// </summary>
    static Result<Unit, string> Ok()
        => Result.Ok<Unit, string>(default);

    static Result<Unit, string> Err(string message)
        => Result.Err<Unit, string>(message);
}
