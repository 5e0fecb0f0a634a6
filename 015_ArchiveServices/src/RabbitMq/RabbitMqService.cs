/*
 * Publishes queue messages to RabbitMQ over one cached connection and channel, which are built on
 * first use from the current options and shared under a single lock. Send declares a durable
 * delayed-message exchange and a durable queue, binds them with the message's routing key, and
 * then publishes a persistent message. SendDelayed publishes straight to the exchange with an
 * x-delay header. Both get the channel through GetModel, which reuses the cached channel while it
 * is open and otherwise opens a new pair through GetConnection. When the options change, an
 * existing connection is torn down and rebuilt at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;

using Archive.Configuration.Options;
using Archive.Services.MessageBroker.Common;

using NortaVio.Archive.Configuration.Management;

using RabbitMQ.Client;

namespace Archive.Services.RabbitMq;

public class RabbitMqService : IQueueService
{
    private readonly IOptionsManager<RabbitMqOptionsLegacy> _optionsManager;
    private readonly RabbitMqServiceLogger _logger;

    /// <summary>
    /// Cached connection and channel. It is read and replaced only while _syncRoot is held, from
    /// Send, SendDelayed and the options callback.
    /// </summary>
    private NortaVio.Archive.Base.Option<ConnectionInfo> _connectionInfo;
    private readonly object _syncRoot = new();

    /// <summary>
    /// Argument for the x-delayed-message exchange type: once a message's delay has passed, it is
    /// routed as a direct exchange would route it, by exact routing key match.
    /// </summary>
    private static readonly Dictionary<string, object> s_exchangeArguments = new()
    {
        { "x-delayed-type", "direct" }
    };

    public RabbitMqService(RabbitMqServiceLogger logger, IOptionsManager<RabbitMqOptionsLegacy> optionsManager)
    {
        _logger = logger;

        _logger.DebugGenericMessage("Begin constructing RabbitMqService.");

        _optionsManager = optionsManager;
        // The callback rebuilds only if a connection already exists. Otherwise the next send
        // builds one from the new options anyway, because GetConnection reads the options on every
        // call.
        _optionsManager.RegisterCallback((_) =>
        {
            lock (_syncRoot)
            if (_connectionInfo.HasValue)
            {
                _logger.DebugGenericMessage("Begin disposing RabbitMqService.");
                // Disposing the pair and setting None stops GetConnectionInfo from reusing a
                // channel that is still open but was built from the old options.
                _connectionInfo.Value.Dispose();
                _connectionInfo = NortaVio.Archive.Base.Option.None<ConnectionInfo>();
                _logger.DebugGenericMessage("End disposing RabbitMqService.");

                _logger.DebugGenericMessage("Begin connecting to RabbitMqService.");
                GetConnectionInfo();
                _logger.DebugGenericMessage("End connecting to RabbitMqService.");
            }
        });

        _logger.DebugGenericMessage("End constructing RabbitMqService.");
    }

    /// <summary>
    /// Runs synchronously on the caller's thread, including any connection setup, and returns an
    /// already completed task, so exceptions are thrown directly instead of through the task.
    /// </summary>
    public Task SendAsync(IQueueMessage message)
    {
        Send(message);
        return Task.CompletedTask;
    }

    public void Send(IQueueMessage message)
    {
        // The lock covers the whole declare-and-publish sequence, so concurrent senders share the
        // one channel without interleaving their commands.
        lock (_syncRoot)
        using (_logger.BeginFunctionScope(nameof(GetConnection)))
        {
            _logger.DebugFunctionBegin(nameof(GetConnection));
            var sw = Stopwatch.StartNew();

            var model = GetModel();

            // The content string is made once, then used both to produce the bytes and for
            // logging.
            var messageContentStr = message.GetContentString();
            ReadOnlyMemory<byte> messageContentBytes = message.GetContentBytes(messageContentStr);

            var queue = message.GetQueue();
            var exchange = message.GetExchange();
            var routingKey = message.GetRoutingKey();

            _logger.DebugDeclareExchangeBegin(exchange);
            // The NoWait declarations do not wait for the broker to confirm them, and they are
            // repeated on every send. The broker accepts a repeat only if the type, durability and
            // arguments match the existing exchange; if they differ, it closes the channel, and
            // the next GetModel call sees the channel closed and reconnects.
            model.ExchangeDeclareNoWait(exchange: exchange,
                                           type: "x-delayed-message",
                                           durable: true,
                                           autoDelete: false,
                                           arguments: s_exchangeArguments);
            _logger.DebugDeclareExchangeEnd(exchange);

            _logger.DebugDeclareQueueBegin(queue);
            model.QueueDeclareNoWait(queue: queue,
                                        durable: true,
                                        exclusive: false,
                                        autoDelete: false,
                                        arguments: null);
            model.QueueBindNoWait(queue: queue,
                                     exchange: exchange,
                                     routingKey: routingKey,
                                     arguments: null);
            _logger.DebugDeclareQueueEnd(queue);

            _logger.DebugSendMessageBegin(messageContentStr, exchange, queue);
            var properties = model.CreateBasicProperties();
            // A persistent delivery mode, together with the durable exchange and queue, lets the
            // message survive a broker restart.
            properties.Persistent = true;
            model.BasicPublish(exchange: exchange,
                                routingKey: routingKey,
                                basicProperties: properties,
                                body: messageContentBytes);
            _logger.DebugSendMessageEnd(messageContentStr, exchange, queue);

            _logger.DebugFunctionEnd(nameof(GetConnection), sw.ElapsedMilliseconds);
        }
    }

    /// <summary>
    /// Creates a single connection and channel, caches them and reuses them while the channel is open.
    /// </summary>
    private ConnectionInfo GetConnectionInfo()
    {
        // Callers must hold _syncRoot, because this check and the replacement of _connectionInfo
        // are not atomic on their own.
        if (_connectionInfo.HasValue && _connectionInfo.Value.Model.IsOpen)
            return _connectionInfo.Value;
        // A closed channel discards the whole pair, including a connection that may still be open.
        if (_connectionInfo.HasValue)
            _connectionInfo.Value.Dispose();
        var connection = GetConnection();
        var model = connection.CreateModel();
        var connectionInfo = new ConnectionInfo
            { Connection = connection, Model = model };
        _connectionInfo = NortaVio.Archive.Base.Option.Some(connectionInfo);
        return connectionInfo;
    }

    private IModel GetModel() => GetConnectionInfo().Model;

    public Task SendDelayedAsync(IQueueMessage message, long delayMs)
    {
        SendDelayed(message, delayMs);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Unlike Send, this declares nothing, so the exchange, queue and binding must already exist,
    /// for example from an earlier Send with the same routing. Otherwise the broker rejects the
    /// publish or drops the message.
    /// </summary>
    public void SendDelayed(IQueueMessage message, long delayMs)
    {
        var exchange = message.GetExchange();
        var routingKey = message.GetRoutingKey();
        // The message bytes are built outside the lock, so serializing them does not block other
        // senders.
        ReadOnlyMemory<byte> messageBytes = message.GetContentBytes();

        lock (_syncRoot)
        {
            var model = GetModel();

            var properties = model.CreateBasicProperties();
            // The delayed-message exchange reads x-delay as the number of milliseconds to hold the
            // message before routing it; for example, 30000 holds it for 30 seconds.
            properties.Headers = new Dictionary<string, object>
            {
                { "x-delay", delayMs }
            };
            properties.Persistent = true;

            model.BasicPublish(exchange: exchange,
                                routingKey: routingKey,
                                basicProperties: properties,
                                body: messageBytes);
        }
    }

    /// <summary>
    /// Logs the options at debug level, showing the password and each certificate passphrase only
    /// as *** when set or null when absent.
    /// </summary>
    private void DumpOptions(RabbitMqOptionsLegacy options)
    {
        _logger.DebugGenericMessage("Begin list legacy options (they will only be used if new options are not specified).");
        _logger.DebugParameterReceived(nameof(options.Hostname), options.Hostname);
        _logger.DebugParameterReceived(nameof(options.Port), options.Port);
        _logger.DebugGenericMessage("End list legacy options (they will only be used if new options are not specified).");

        _logger.DebugGenericMessage("Begin list options.");
        _logger.DebugParameterReceived(nameof(options.Username), options.Username);
        _logger.DebugParameterReceived(nameof(options.Password), options.Password is null ? "null" : "***");
        if (options.Endpoints is not null)
        {
            foreach (var item in options.Endpoints)
            {
                _logger.DebugParameterReceived(nameof(item.Hostname), item.Hostname ?? "null");
                // A missing endpoint port is logged as -1, while GetConnection uses 5672 in its
                // place.
                _logger.DebugParameterReceived(nameof(item.Port), item.Port ?? -1);
                _logger.DebugParameterReceived(nameof(item.SslEnabled), item.SslEnabled);
                _logger.DebugParameterReceived(nameof(item.SslServerName), item.SslServerName ?? "null");
                _logger.DebugParameterReceived(nameof(item.SslCertPath), item.SslCertPath ?? "null");
                _logger.DebugParameterReceived(nameof(item.SslCertPassphrase), item.SslCertPassphrase is null ? "null" : "***");
            }
        }
        _logger.DebugGenericMessage("End list options.");
    }

    private IConnection GetConnection()
    {
        using (_logger.BeginFunctionScope(nameof(GetConnection)))
        {
            _logger.DebugFunctionBegin(nameof(GetConnection));
            var sw = Stopwatch.StartNew();

            var options = _optionsManager.Get();

            DumpOptions(options);

            List<AmqpTcpEndpoint> endpointList;

            // The legacy single-host settings are used only when no endpoint list is given, and an
            // empty list counts as none.
            if (options.Endpoints is null || options.Endpoints.Count == 0)
            {
                endpointList =
                [
                    new AmqpTcpEndpoint
                    {
                        // The legacy port is used exactly as given, while the endpoint branch
                        // below puts 5672 in place of a missing port.
                        HostName = options.Hostname,
                        Port = options.Port,
                        Ssl = !options.SslEnabled
                            ? new SslOption { Enabled = false }
                            : new SslOption
                            {
                                Enabled = true,
                                CertPath = options.SslCertPath,
                                CertPassphrase = options.SslCertPassphrase,
                                Version = SslProtocols.Tls12,
                                ServerName = options.SslServerName
                            }
                    }
                ];
            }
            else
            {
                endpointList = [.. options.Endpoints.Select(x =>
                    new AmqpTcpEndpoint
                    {
                        HostName = x.Hostname,
                        Port = x.Port ?? 5672,
                        Ssl = !x.SslEnabled
                            ? new SslOption { Enabled = false }
                            : new SslOption
                            {
                                Enabled = true,
                                CertPath = x.SslCertPath,
                                CertPassphrase = x.SslCertPassphrase,
                                Version = SslProtocols.Tls12,
                                ServerName = x.SslServerName
                            }
                    })];
            }

            // EXTERNAL is listed before PLAIN, so the client uses certificate-based authentication
            // when the server offers it and falls back to username and password otherwise.
            var factory = new ConnectionFactory
            {
                AuthMechanisms = [new ExternalMechanismFactory(), new PlainMechanismFactory()],
                Password = options.Password,
                UserName = options.Username,
                VirtualHost = options.VirtualHost,
                DispatchConsumersAsync = true,
            };

            // If no listed endpoint accepts the connection, the client's exception propagates
            // through GetConnectionInfo to the sender or to the options callback.
            var connection = factory.CreateConnection(endpointList);

            _logger.DebugFunctionEnd(nameof(GetConnection), sw.ElapsedMilliseconds);
            return connection;
        }
    }
}
