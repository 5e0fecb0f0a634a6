using System.Text.Json;

namespace Archive.Services.MessageBroker.Publisher;

/// <summary>
/// Represents RabbitMQ publisher options.
/// </summary>
internal class RabbitMqPublisherOptions
{
    /// <summary>
    /// Configuration section name.
    /// </summary>
    public const string SectionName = "RabbitMq";

    /// <summary>
    /// Gets or sets name of exchange.
    /// </summary>
    public string Name { get; set; } = "unnamed";

    /// <summary>
    /// Gets or sets user name for RabbitMQ.
    /// </summary>
    public string UserName { get; set; } = "guest";

    /// <summary>
    /// Gets or sets password for RabbitMQ.
    /// </summary>
    public string Password { get; set; } = "guest";

    /// <summary>
    /// Gets or sets virtual host for RabbitMQ.
    /// </summary>
    public string VirtualHost { get; set; } = "/";

    /// <summary>
    /// Gets or sets host name for RabbitMQ.
    /// </summary>
    public string HostName { get; set; } = "localhost";

    /// <summary>
    /// Gets or sets port for RabbitMQ.
    /// </summary>
    public int? Port { get; set; } = 5672;

    /// <summary>
    /// Serializes every property, including Password.
    /// </summary>
    public override string ToString()
    {
        var jsonSerializerOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
        };

        return JsonSerializer.Serialize(this, jsonSerializerOptions);
    }
}
