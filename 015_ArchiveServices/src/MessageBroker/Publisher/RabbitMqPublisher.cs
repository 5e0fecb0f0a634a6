/*
 * Publishes messages to RabbitMQ, keeping one connection and one channel per exchange name and
 * creating them on first use from the validated publisher configuration. Publish runs under one
 * lock: GetModel finds or rebuilds the cached channel, CheckModel rejects a closed one, and
 * InternalPublish sends the bytes. Failures are returned as Exception values rather than thrown;
 * the constructor is the only place that throws, when the configuration fails validation. Dispose
 * closes every cached channel first, then every connection.
 */
using Archive.Services.MessageBroker.Common;
using Microsoft.Extensions.Options;
using RabbitMQ.Client;

namespace Archive.Services.MessageBroker.Publisher;

/// <summary>
/// RabbitMQ message publisher.
/// </summary>
internal class RabbitMqPublisher : IPublisher, IDisposable
{
    /// <summary>
    /// Starting capacity of both caches; they grow past it when more exchanges are used.
    /// </summary>
    private const int ExpectedCapacity = 4;

    private readonly RabbitMqPublisherConfiguration _configuration;
    /// <summary>
    /// Both caches are keyed by exchange name, and each _models entry is a channel opened on the
    /// _connections entry with the same key.
    /// </summary>
    private readonly Dictionary<string, IConnection> _connections;
    private readonly Dictionary<string, IModel> _models;
    /// <summary>
    /// Guards both dictionaries and the cached channels, so concurrent Publish calls run one at a
    /// time.
    /// </summary>
    private readonly object _sync = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="RabbitMqPublisher"/> class.
    /// </summary>
    /// <param name="options">RabbitMQ connection options.</param>
    /// <exception cref="Exception">
    /// Configuration value from <paramref name="options"/> is incorrect.
    /// </exception>
    public RabbitMqPublisher(IOptions<RabbitMqPublisherOptions> options)
    {
        var (config, err) = RabbitMqPublisherConfiguration.Create(options.Value);

        if (err != null)
        {
            // A validation error from Create is thrown, so no publisher is built with missing or
            // blank settings.
            throw err;
        }

        _configuration = config!;
        _connections = new Dictionary<string, IConnection>(ExpectedCapacity);
        _models = new Dictionary<string, IModel>(ExpectedCapacity);
    }

    /// <inheritdoc/>
    public Exception? Publish(IQueueMessage message)
    {
        lock (_sync)
        {
            var (model, getModelErr) = GetModel(message);

            if (getModelErr != null)
            {
                return getModelErr;
            }

            var modelErr = CheckModel(model!);

            if (modelErr != null)
            {
                return modelErr;
            }

            var publishErr = InternalPublish(message, null, model!);

            return publishErr;
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        foreach (var model in _models.Values)
        {
            model.Dispose();
        }

        foreach (var connection in _connections.Values)
        {
            connection.Dispose();
        }
    }

    /// <summary>
    /// Get model to publish message.
    /// </summary>
    /// <param name="message">Message to be published.</param>
    /// <returns></returns>
    private (IModel? Model, Exception? Err) GetModel(IQueueMessage message)
    {
        var exchangeName = message.GetExchange();

        // A closed channel is evicted and disposed so that the next check creates a replacement.
        if (_models.TryGetValue(exchangeName, out var model) && model.IsClosed)
        {
            _models.Remove(exchangeName);
            model.Dispose();
        }

        if (!_models.TryGetValue(exchangeName, out model))
        {
            // A closed connection is likewise dropped, while an open one is reused, so a channel
            // that closed on its own is reopened on the same connection.
            if (_connections.TryGetValue(exchangeName, out var connection) && !connection.IsOpen)
            {
                _connections.Remove(exchangeName);
                connection.Dispose();
            }

            // Example: the first publish to exchange "orders" finds neither cache entry, so it
            // opens a connection and a channel and stores both; later publishes to "orders" reuse
            // them, while "audit" gets a connection of its own.
            if (!_connections.TryGetValue(exchangeName, out connection))
            {
                var connectionFactory = new ConnectionFactory
                {
                    UserName = _configuration.UserName,
                    Password = _configuration.Password,
                    VirtualHost = _configuration.VirtualHost,
                    HostName = _configuration.HostName,
                    Port = _configuration.Port,
                };

                try
                {
                    connection = connectionFactory.CreateConnection();
                }
                catch (Exception ex)
                {
                    return (null, ex);
                }

                _connections.Add(exchangeName, connection);
            }

            try
            {
                // If opening the channel fails, the new connection stays cached and is reused on
                // the next attempt.
                model = connection.CreateModel();
            }
            catch (Exception ex)
            {
                return (null, ex);
            }

            _models.Add(exchangeName, model);
        }

        return (model, null);
    }

    /// <summary>
    /// Internal publish of message.
    /// </summary>
    /// <param name="message">Message to be published.</param>
    /// <param name="properties">Message properties (optional).</param>
    /// <param name="model">Model to be used.</param>
    /// <returns>Null for success or the exception that occurred.</returns>
    private static Exception? InternalPublish(
        IQueueMessage message,
        IBasicProperties? properties,
        IModel model)
    {
        var exchangeName = message.GetExchange();
        var routingKey = message.GetRoutingKey();
        var content = message.GetContentBytes();

        try
        {
            // Null properties send the message without headers; exchange, routing key and content
            // all come from the message.
            model.BasicPublish(exchangeName, routingKey, properties, content);
        }
        catch (Exception ex)
        {
            return ex;
        }

        return null;
    }

    /// <summary>
    /// Make additional checks of <paramref name="model"/>.
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    private static Exception? CheckModel(IModel model)
    {
        // The error is returned as a value, and Publish passes it straight back to its caller.
        if (model == null)
        {
            return new Exception("No model is set for consumer.");
        }

        if (model.IsClosed)
        {
            return new Exception("Model is closed and can no longer be used.");
        }

        return null;
    }
}
