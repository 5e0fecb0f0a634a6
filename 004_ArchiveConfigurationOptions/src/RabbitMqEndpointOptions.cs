/*
 * Describes one RabbitMQ endpoint for JSON binding: host, AMQP port, optional TLS settings and
 * management API address, most with defaults.
 */
using System.Text.Json.Serialization;

namespace Archive.Configuration.Options;

public class RabbitMqEndpointOptions
{
    public const string HostNameDefault = "localhost";
    public const string PortParameterName = "Port";
    public const int PortDefault = 5672;
    public const int PortDefaultSsl = 5671;
    public const bool SslEnabledDefault = false;
    public const string? SslCertPathDefault = null;
    public const string? SslCertPassphraseDefault = null;
    public const string? SslServerNameDefault = null;
    public const string ApiAddressParameterName = "ApiAddress";

    [JsonPropertyName(nameof(Hostname))] public string Hostname { get; set; } = HostNameDefault;

    /// <summary>
    /// Nullable, so JSON can set null explicitly; the initializer applies 5672 only when the key is
    /// absent.
    /// </summary>
    [JsonPropertyName(PortParameterName)] public int? Port { get; set; } = PortDefault;

    /// <summary>
    /// False by default, matching SslEnabledDefault, so TLS is off unless configured.
    /// </summary>
    [JsonPropertyName(nameof(SslEnabled))] public bool SslEnabled { get; set; }

    [JsonPropertyName(nameof(SslCertPath))]
    public string? SslCertPath { get; set; }

    [JsonPropertyName(nameof(SslCertPassphrase))]
    public string? SslCertPassphrase { get; set; }

    [JsonPropertyName(nameof(SslServerName))]
    public string? SslServerName { get; set; }

    /// <summary>
    /// The default points at the local RabbitMQ management HTTP API on port 15672.
    /// </summary>
    [JsonPropertyName(ApiAddressParameterName)]
    public string ApiAddress { get; set; } = "http://localhost:15672";
}
