/*
 * Wraps one RabbitMQ connection and a single channel that both consumes from the configured queue
 * and publishes. Reset must run first: it opens the channel, declares the delayed exchange and the
 * durable queue, binds them, and only then stores the channel in Model. SetCallback and both
 * publish methods go through CheckModel, which returns an error rather than throwing while Model
 * is unset or closed. Each received message is wrapped in MessageInfo and handed to the caller's
 * callback, then acknowledged unless auto-ack is on. The instance owns the connection and disposes
 * it along with the channel.
 */
using Archive.Services.MessageBroker.Common;
using NortaVio.Archive.Base;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace Archive.Services.MessageBroker.Consumer;

/// <summary>
/// RabbitMQ consumer.
/// </summary>
internal class RabbitMqConsumer : IConsumer, IDisposable
{
    /// <summary>
    /// Binding key used by Reset, so the queue receives only messages published to the exchange
    /// with an empty routing key.
    /// </summary>
    private const string DefaultRoutingKey = "";

    /// <summary>
    /// Gets configuration.
    /// </summary>
    public RabbitMqConsumerConfiguration Configuration { get; }

    /// <summary>
    /// Gets connection being used.
    /// </summary>
    public IConnection Connection { get; }

    /// <summary>
    /// Gets model of RabbitMQ connection.
    /// </summary>
    public IModel? Model { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="RabbitMqConsumer"/> class.
    /// </summary>
    /// <param name="configuration">Consumer configuration.</param>
    /// <param name="connection">RabbitMQ connection model.</param>
    public RabbitMqConsumer(RabbitMqConsumerConfiguration configuration, IConnection connection)
    {
        Configuration = configuration;
        Connection = connection;
        Model = null;
    }

    /// <inheritdoc/>
    public long GetDelay()
    {
        return Configuration.DelayMs;
    }

    /// <inheritdoc/>
    public Result<Unit, string> Reset()
    {
        // The earlier channel is disposed before a new one is opened, so repeated Reset calls do
        // not leave old channels open.
        Model?.Dispose();

        try
        {
            var model = Connection.CreateModel();
            // Declared as the publisher declares them, so a fresh broker has them before the bind.
            model.ExchangeDeclare(Configuration.ExchangeName, "x-delayed-message", true, false,
                new Dictionary<string, object> { { "x-delayed-type", "direct" } });
            model.QueueDeclare(Configuration.QueueName, true, false, false);
            model.QueueBind(Configuration.QueueName, Configuration.ExchangeName, DefaultRoutingKey);
            // Model is assigned only after every declaration has succeeded; a failure in any of
            // them comes back as an Err carrying the exception message.
            Model = model;
        }
        catch (Exception e)
        {
            return Result.Err<Unit, string>(e.Message);
        }

        return Result.Ok<Unit, string>(default);
    }

    /// <inheritdoc/>
    public Result<Unit, string> SetCallback(
        Func<IConsumer, MessageInfo, CancellationToken, Task<Result<Unit, string>>> callback,
        CancellationToken cancellationToken)
    {
        var modelCheckResult = CheckModel();

        if (modelCheckResult.IsErr)
        {
            return modelCheckResult;
        }

        try
        {
            var eventingBasicConsumer = new AsyncEventingBasicConsumer(Model!);

            // Prefetch limits from configuration cap the unacknowledged deliveries handed to this
            // consumer; the final false applies them per consumer rather than to the whole
            // channel.
            Model!.BasicQos(
                Configuration.PrefetchSize, 
                Configuration.PrefetchCount,
                false);

            eventingBasicConsumer.Received += async (_, args) =>
            {
                var body = args.Body;
                var exchange = args.Exchange;
                var routingKey = args.RoutingKey;
                var properties = args.BasicProperties;

                // The callback is awaited before the ack, so a message is acknowledged only after
                // processing has finished; the ack is sent whatever Result comes back, and an
                // exception from the callback skips it.
                await callback(
                    this,
                    new MessageInfo
                    {
                        Content = body,
                        Exchange = exchange,
                        RoutingKey = routingKey,
                        BasicProperties = properties
                    },
                    cancellationToken);

                if (!Configuration.AutoAck)
                {
                    Model!.BasicAck(args.DeliveryTag, false);
                    await Task.Yield();
                }
            };

            // Consumption starts here; with AutoAck true the broker counts deliveries as
            // acknowledged on send, so the manual ack branch in the handler is skipped.
            Model!.BasicConsume(Configuration.QueueName, Configuration.AutoAck, eventingBasicConsumer);
        }
        catch (Exception e)
        {
            return Result.Err<Unit, string>(e.Message);
        }

        return Result.Ok<Unit, string>(default);
    }

    /// <inheritdoc/>
    public Result<Unit, string> Publish(IQueueMessage message)
    {
        var checkModelResult = CheckModel();

        if (checkModelResult.IsErr)
        {
            return checkModelResult;
        }

        // Sends with no properties, to the exchange and routing key carried by the message rather
        // than to the configured exchange.
        return InternalPublish(message, null);
    }

    /// <inheritdoc/>
    public Result<Unit, string> PublishDelayed(IQueueMessage message)
    {
        var checkModelResult = CheckModel();

        if (checkModelResult.IsErr)
        {
            return checkModelResult;
        }

        var properties = Model!.CreateBasicProperties();
        // The x-delay header carries Configuration.DelayMs, the same value GetDelay returns, for a
        // delayed-message exchange like the one Reset declares.
        properties.Headers = new Dictionary<string, object>
        {
            { "x-delay", Configuration.DelayMs }
        };

        return InternalPublish(message, properties);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // The channel is disposed before the connection it belongs to.
        Model?.Dispose();
        Connection.Dispose();
    }

    /// <summary>
    /// Internal publish of message.
    /// </summary>
    /// <param name="message">Message to be published.</param>
    /// <param name="properties">Message properties (optional).</param>
    /// <returns>Result with unit value for success or string with error message.</returns>
    /// <exception cref="InvalidOperationException">
    /// Model is null.
    /// </exception>
    private Result<Unit, string> InternalPublish(IQueueMessage message, IBasicProperties? properties)
    {
        if (Model == null)
        {
            // Both callers run CheckModel first, so this throw fires only when InternalPublish is
            // reached without that check.
            throw new InvalidOperationException("Model cannot be null.");
        }

        var exchangeName = message.GetExchange();
        var routingKey = message.GetRoutingKey();
        var content = message.GetContentBytes();

        try
        {
            // Broker or channel failures are turned into an Err carrying the exception message.
            Model.BasicPublish(exchangeName, routingKey, properties, content);
        }
        catch (Exception e)
        {
            return Result.Err<Unit, string>(e.Message);
        }

        return Result.Ok<Unit, string>(default);
    }

    /// <summary>
    /// Make additional checks of <see cref="Model"/>.
    /// </summary>
    /// <returns></returns>
    private Result<Unit, string> CheckModel()
    {
        // Null means no Reset has succeeded yet; a closed channel cannot be reused and needs
        // another Reset.
        if (Model == null)
        {
            return Result.Err<Unit, string>("No model is set for consumer.");
        }

        if (Model.IsClosed)
        {
            return Result.Err<Unit, string>("Model is closed and can no longer be used.");
        }

        return Result.Ok<Unit, string>(default);
    }
}
