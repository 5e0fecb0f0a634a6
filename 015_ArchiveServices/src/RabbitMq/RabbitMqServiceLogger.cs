/*
 * Defines debug-level messages for the RabbitMQ publishing steps, with fixed event ids from 4096
 * to 4101. They are partial methods, and the Microsoft.Extensions.Logging source generator writes
 * their bodies from each LoggerMessage attribute.
 */
using Archive.Logger;

using Microsoft.Extensions.Logging;

namespace Archive.Services.RabbitMq;

public partial class RabbitMqServiceLogger : BaseLogger<RabbitMqServiceLogger>
{
    /// <summary>
    /// The generated method bodies log through this field, because the partial methods take no
    /// logger parameter.
    /// </summary>
    private readonly ILogger<RabbitMqServiceLogger> _logger;

    public RabbitMqServiceLogger(ILogger<RabbitMqServiceLogger> logger) : base(logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// The message argument is the full content string, so the debug logs contain the whole
    /// payload.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Debug, EventId = 4096,
        Message = "Begin sending message {message} to exchange {exchange} (queue {queue})")]
    public partial void DebugSendMessageBegin(string message, string exchange, string queue);

    [LoggerMessage(Level = LogLevel.Debug, EventId = 4097,
        Message = "Begin declaring queue {queue}.")]
    public partial void DebugDeclareQueueBegin(string queue);

    [LoggerMessage(Level = LogLevel.Debug, EventId = 4098,
        Message = "End declaring queue {queue}.")]
    public partial void DebugDeclareQueueEnd(string queue);

    [LoggerMessage(Level = LogLevel.Debug, EventId = 4099,
        Message = "Begin declaring exchange {exchange}.")]
    public partial void DebugDeclareExchangeBegin(string exchange);

    [LoggerMessage(Level = LogLevel.Debug, EventId = 4100,
        Message = "End declaring exchange {exchange}.")]
    public partial void DebugDeclareExchangeEnd(string exchange);

    [LoggerMessage(Level = LogLevel.Debug, EventId = 4101,
        Message = "End sending message {message} to exchange {exchange} (queue {queue}).")]
    public partial void DebugSendMessageEnd(string message, string exchange, string queue);
}
