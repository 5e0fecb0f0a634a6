using System.Text.Json.Serialization;

namespace Archive.Services.MessageBroker.Consumer;

/// <summary>Параметры потребителя</summary>
public class RabbitMqEndpointOptions
{
    /// <summary>Значение параметра HostName по умолчанию.</summary>
    public const string HostNameDefault = "localhost";

    /// <summary>Имя параметра конфигурации порта.</summary>
    public const string PortParameterName = "Port";

    /// <summary>Значение параметра Port по умолчанию.</summary>
    public const int PortDefault = 5672;

    /// <summary>Значение параметра Port по умолчанию при использовании SSL.</summary>
    public const int PortDefaultSsl = 5671;

    /// <summary>Значение параметра SslEnabled по умолчанию.</summary>
    public const bool SslEnabledDefault = false;

    /// <summary>Значение параметра SslCertPath по умолчанию.</summary>
    public const string? SslCertPathDefault = null;

    /// <summary>Значение параметра SslCertPassphrase по умолчанию.</summary>
    public const string? SslCertPassphraseDefault = null;

    /// <summary>Значение параметра SslServerName по умолчанию.</summary>
    public const string? SslServerNameDefault = null;

    /// <summary>Использовать ли SSL для подключения к брокеру</summary>
    /// <example><code>true</code></example>
    [JsonPropertyName("SslEnabled")]
    public bool SslEnabled { get; set; } = SslEnabledDefault;

    /// <summary>Путь к файлу сертификата клиента-потребителя (внутри контейнера)</summary>
    /// <example><code>MessageBroker/Certs/rabbit-consumer.pfx</code></example>
    [JsonPropertyName("SslCertPath")]
    public string? SslCertPath { get; set; } = SslCertPathDefault;

    /// <summary>Пароль для открытия сертификата клиента-потребителя.</summary>
    /// <example><code>rabbit-consumer_passphrase</code></example>
    [JsonPropertyName("SslCertPassphrase")]
    public string? SslCertPassphrase { get; set; } = SslCertPassphraseDefault;

    /// <summary>Имя сервера как указано в серверном сертификате RabbitMQ UPN или SAN</summary>
    /// <example><code>RABBIT-SERVER</code></example>
    [JsonPropertyName("SslServerName")]
    public string? SslServerName { get; set; } = SslServerNameDefault;

    /// <summary>Имя хоста сервера RabbitMQ.</summary>
    /// <example><code>rabbit-server</code></example>
    [JsonPropertyName("Hostname")]
    public string Hostname { get; set; } = HostNameDefault;

    /// <summary>Порт сервера RabbitMQ</summary>
    /// <example><code>5672</code></example>
    [JsonPropertyName("Port")]
    public int? Port { get; set; } = PortDefault;
}
