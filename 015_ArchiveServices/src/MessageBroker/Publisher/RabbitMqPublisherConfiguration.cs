using System.Text.Json;

namespace Archive.Services.MessageBroker.Publisher;

/// <summary>
/// Represents publisher configuration.
/// </summary>
public class RabbitMqPublisherConfiguration
{
    /// <summary>
    /// Gets publisher name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets user name.
    /// </summary>
    public string UserName { get; }

    /// <summary>
    /// Gets password.
    /// </summary>
    public string Password { get; }

    /// <summary>
    /// Gets host name.
    /// </summary>
    public string HostName { get; }

    /// <summary>
    /// Gets virtual host.
    /// </summary>
    public string VirtualHost { get; }

    /// <summary>
    /// Gets port.
    /// </summary>
    public int Port { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="RabbitMqPublisherConfiguration"/> class.
    /// </summary>
    /// <param name="options">Configuration data.</param>
    private RabbitMqPublisherConfiguration(RabbitMqPublisherOptions options)
    {
        // Values are trimmed here. Create has already rejected whitespace-only values, so none of
        // them end up empty.
        Name = options.Name.Trim();
        UserName = options.UserName.Trim();
        Password = options.Password.Trim();
        HostName = options.HostName.Trim();
        VirtualHost = options.VirtualHost.Trim();
        // Safe to dereference because Create has already checked HasValue.
        Port = options.Port!.Value;
    }

    /// <summary>
    /// Creates configuration from options.
    /// </summary>
    /// <param name="options">Publisher options.</param>
    /// <returns></returns>
    internal static (RabbitMqPublisherConfiguration? RabbitMqPublisherConfiguration, Exception? Err) Create(
        RabbitMqPublisherOptions options)
    {
        // Validation order decides which error is reported when several settings are invalid; the
        // first failure wins.
        if (string.IsNullOrWhiteSpace(options.UserName))
        {
            return (null, new ArgumentException(Strings.InvalidArgument("UserName")));
        }

        if (string.IsNullOrWhiteSpace(options.Password))
        {
            return (null, new ArgumentException(Strings.InvalidArgument("Password")));
        }

        if (string.IsNullOrWhiteSpace(options.VirtualHost))
        {
            return (null, new ArgumentException(Strings.InvalidArgument("VirtualHost")));
        }

        if (string.IsNullOrWhiteSpace(options.HostName))
        {
            return (null, new ArgumentException(Strings.InvalidArgument("HostName")));
        }

        if (!options.Port.HasValue)
        {
            return (null, new ArgumentException(Strings.InvalidArgument("Port")));
        }

        if (string.IsNullOrWhiteSpace(options.Name))
        {
            return (null, new ArgumentException(Strings.InvalidArgument("Name")));
        }

        var stringRepresentation = new RabbitMqPublisherConfiguration(options);
        return (stringRepresentation, null);
    }

    public override string ToString()
    {
        var jsonSerializerOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
        };

        return JsonSerializer.Serialize(this, jsonSerializerOptions);
    }
}
