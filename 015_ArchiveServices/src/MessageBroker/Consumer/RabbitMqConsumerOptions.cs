/*
 * Holds the settings of one RabbitMQ message consumer as bound from JSON, and checks and compares
 * them. Validate returns Ok at once for a disabled consumer. Otherwise it runs its checks in a
 * fixed order and returns only the first failure. Connection checks take one of two routes. When
 * Endpoints is null or empty, the top-level Hostname, Port and SSL fields are used. Otherwise each
 * endpoint is checked and those top-level fields are skipped. GetEqualityComponents yields the
 * values used for value equality, and ToString passes the object with indented JSON options to
 * RabbitMqSecrets.ToMaskedJson.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using Archive.Configuration.Options;
using NortaVio.Archive.Base;
using static Archive.Configuration.Options.CommonErrors;

namespace Archive.Services.MessageBroker.Consumer;

/// <summary>Параметры consumer-а сообщений через RabbitMQ.</summary>
public class RabbitMqConsumerOptions : ValueObject, IValidatableOptions
{
    /// <summary>Значение параметра Enabled по умолчанию.</summary>
    public const bool EnabledDefault = false;

    /// <summary>Значение параметра Name по умолчанию.</summary>
    public const string NameDefault = "unnamed";

    /// <summary>Значение параметра UserName по умолчанию.</summary>
    public const string UserNameDefault = "guest";

    /// <summary>Значение параметра Password по умолчанию.</summary>
    public const string PasswordDefault = "guest";

    /// <summary>Значение параметра SslEnabled по умолчанию.</summary>
    public const bool SslEnabledDefault = false;

    /// <summary>Значение параметра SslCertPath по умолчанию.</summary>
    public const string? SslCertPathDefault = null;

    /// <summary>Значение параметра SslCertPassphrase по умолчанию.</summary>
    public const string? SslCertPassphraseDefault = null;

    /// <summary>Значение параметра SslServerName по умолчанию.</summary>
    public const string? SslServerNameDefault = null;

    /// <summary>Значение параметра VirtualHost по умолчанию.</summary>
    public const string VirtualHostDefault = "/";

    /// <summary>Значение параметра HostName по умолчанию.</summary>
    public const string HostNameDefault = "localhost";

    /// <summary>Имя параметра конфигурации порта.</summary>
    public const string PortParameterName = "Port";

    /// <summary>Значение параметра Port по умолчанию.</summary>
    public const int PortDefault = 5672;

    /// <summary>Значение параметра Port по умолчанию при использовании SSL.</summary>
    public const int PortDefaultSsl = 5671;

    /// <summary>Имя параметра SilenceSslPortWarning.</summary>
    public const string SilenceSslPortWarningParameterName = "SilenceSslPortWarning";

    /// <summary>Значение SilenceSslPortWarning по умолчанию.</summary>
    public const bool SilenceSslPortWarningDefault = false;

    /// <summary>Значение PrefetchSize по умолчанию.</summary>
    public const uint PrefetchSizeDefault = 0;

    /// <summary>Значение PrefetchCount по умолчанию.</summary>
    public const ushort PrefetchCountDefault = 1;

    /// <summary>Значение AutoAck по умолчанию.</summary>
    public const bool AutoAckDefault = false;

    /// <summary>Значение DelayMs по умолчанию.</summary>
    public const long DelayMsDefault = 5000;

    /// <summary>Извлекает настройки JSON-сериализации для отладки.</summary>
    private static JsonSerializerOptions PrettyPrintJsonSerializerOptions => new() { WriteIndented = true };

    /// <summary>Включен ли потребитель.</summary>
    /// <example><code>true</code></example>
    [JsonPropertyName("Enabled")]
    public bool Enabled { get; set; } = EnabledDefault;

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

    /// <summary>Имя очереди, из которой следует обрабатывать сообщения.</summary>
    /// <example><code>document_queue</code></example>
    [JsonPropertyName("QueueName")]
    public string QueueName { get; set; } = default!;

    /// <summary>Имя обменника.</summary>
    /// <example><code>document_exchange</code></example>
    [JsonPropertyName("ExchangeName")]
    public string ExchangeName { get; set; } = default!;

    /// <summary>Нужно ли подавлять  предупреждение о возможным использованием неправильного порта при использовании TLS.</summary>
    /// <example><code>false</code></example>
    [JsonPropertyName("SilenceSslPortWarning")]
    public bool SilenceSslPortWarning { get; set; } = SilenceSslPortWarningDefault;

    /// <summary>Тип потребителя.</summary>
    /// <example><code>Document</code></example>
    [JsonPropertyName("Type")]
    public string Type { get; set; } = default!;

    // ReSharper disable once JsonSerializerIsFinalClass
    public override string ToString() => RabbitMqSecrets.ToMaskedJson(this, PrettyPrintJsonSerializerOptions);

    /// <inheritdoc />
    public Result<Unit, string> Validate()
    {
        // A disabled consumer passes with no other check, so empty queue names or a missing
        // certificate are accepted while Enabled is false.
        if (!Enabled)
        {
            // Если клиент деактивирован, проверка не имеет смысла
            return Result.Ok<Unit, string>(default);
        }

        // Credentials are required whether or not SSL is on. The defaults "guest"/"guest" satisfy
        // this check, so only blanks set in the configuration fail.
        if (string.IsNullOrWhiteSpace(Username))
        {
            return InvalidParameterValueResult(nameof(Username), Username, "parameter cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(Password))
        {
            return InvalidParameterValueResult(nameof(Password), Password, "parameter cannot be empty");
        }

        // QueueName and ExchangeName start as null, so an enabled consumer must set both
        // explicitly.
        if (string.IsNullOrWhiteSpace(QueueName))
        {
            return InvalidParameterValueResult(nameof(QueueName), QueueName, "parameter cannot be empty");
        }

        if (string.IsNullOrWhiteSpace(ExchangeName))
        {
            return InvalidParameterValueResult(nameof(ExchangeName), ExchangeName, "parameter cannot be empty");
        }

        // The default "/" passes, so only a blank value set in the configuration fails here.
        if (string.IsNullOrWhiteSpace(VirtualHost))
        {
            return InvalidParameterValueResult(nameof(VirtualHost), VirtualHost, "parameter cannot be empty");
        }

        // Endpoints starts as an empty list, so the single-host route applies unless the
        // configuration lists endpoints. A JSON null lands here as well.
        if (Endpoints == null || Endpoints.Count == 0)
        {
            // Hostname defaults to "localhost", so only a blank value set in the configuration
            // fails.
            if (string.IsNullOrWhiteSpace(Hostname))
            {
                return InvalidParameterValueResult(nameof(Hostname), Hostname, "parameter cannot be empty");
            }

            // Port is nullable, so a JSON null reaches this check. Left unset, it stays at the
            // default 5672.
            if (Port == null)
            {
                return InvalidParameterValueResult(PortParameterName, Port, "parameter cannot be empty");
            }

            // In the single-host route, the SSL fields are checked only when SslEnabled is true.
            // With SSL off, the certificate settings are ignored.
            if (SslEnabled)
            {
                // File.Exists returns false for a null or empty path, so an unset path and a
                // missing file give the same error.
                if (!File.Exists(SslCertPath))
                {
                    return InvalidParameterValueResult(nameof(SslCertPath), SslCertPath,
                        "SSL is requested, but the user certificate file is not specified or does not exist");
                }

                if (string.IsNullOrWhiteSpace(SslCertPassphrase))
                {
                    return InvalidParameterValueResult(nameof(SslCertPassphrase), SslCertPassphrase,
                        "SSL is requested, but PFX password is not specified for use certificate");
                }

                // Loading the PFX with the passphrase shows that the file and password work
                // together. The certificate is disposed at once. Only a CryptographicException is
                // turned into a result, and any other load error propagates to the caller.
                try
                {
                    using (new X509Certificate2(SslCertPath, SslCertPassphrase))
                    {
                    }
                }
                catch (CryptographicException)
                {
                    // The passphrase is reported as "***" rather than its value, so it stays out
                    // of the error text.
                    return InvalidParameterValueResult(nameof(SslCertPassphrase), "***",
                        "invalid password for PFX");
                }

                // The server name is checked only after the certificate opens, so a bad
                // certificate is reported first even when the name is also missing.
                if (string.IsNullOrWhiteSpace(SslServerName))
                {
                    return InvalidParameterValueResult(nameof(SslServerName), SslServerName,
                        "SSL is requested, but SAN is not specified. NOTE: if multiple servers are used, their certificates MUST all include the same SAN (there can be multiple SANs in one server certificate)");
                }
            }
        }
        else
        {
            // Endpoints are checked in list order, and the first failing one ends validation. Its
            // error uses the same parameter names as the top-level fields and does not say which
            // endpoint it was.
            foreach (RabbitMqEndpointOptions endpoint in Endpoints)
            {
                if (string.IsNullOrWhiteSpace(endpoint.Hostname))
                {
                    return InvalidParameterValueResult(nameof(Hostname), endpoint.Hostname, "parameter cannot be empty");
                }

                if (endpoint.Port == null)
                {
                    return InvalidParameterValueResult(PortParameterName, endpoint.Port,
                        "parameter cannot be empty");
                }

                // SSL is decided per endpoint, so plain and SSL endpoints can be mixed in one
                // list.
                if (endpoint.SslEnabled)
                {
                    if (!File.Exists(endpoint.SslCertPath))
                    {
                        return InvalidParameterValueResult(nameof(SslCertPath), endpoint.SslCertPath,
                            "SSL is requested, but the user certificate file is not specified or does not exist");
                    }

                    if (string.IsNullOrWhiteSpace(endpoint.SslCertPassphrase))
                    {
                        return InvalidParameterValueResult(nameof(SslCertPassphrase), endpoint.SslCertPassphrase,
                            "SSL is requested, but PFX password is not specified for use certificate");
                    }

                    try
                    {
                        // As with the top-level certificate, the PFX is opened only to prove that
                        // the passphrase works and is then disposed.
                        using (new X509Certificate2(endpoint.SslCertPath, endpoint.SslCertPassphrase))
                        {
                        }
                    }
                    catch (CryptographicException)
                    {
                        return InvalidParameterValueResult(nameof(SslCertPassphrase), "***",
                            "invalid password for PFX");
                    }

                    if (string.IsNullOrWhiteSpace(endpoint.SslServerName))
                    {
                        return InvalidParameterValueResult(nameof(SslServerName), endpoint.SslServerName,
                            "SSL is requested, but SAN is not specified. NOTE: if multiple servers are used, their certificates MUST all include the same SAN (there can be multiple SANs in one server certificate)");
                    }
                }
            }
        }

        // Matching against ConsumerType ignores case, so "document" and "Document" both pass,
        // while null or empty fails. Enum.TryParse also accepts a numeric string.
        if (!Enum.TryParse<ConsumerType>(Type, true, out _))
        {
            return InvalidParameterValueResult(nameof(Type), Type,
                "parameter cannot be empty and must be a supported type. Supported types: Notification, Document, Signature");
        }

        // Name defaults to "unnamed", so only a blank value set in the configuration fails.
        if (string.IsNullOrWhiteSpace(Name))
        {
            return InvalidParameterValueResult(nameof(Name), Name, "parameter cannot be empty");
        }

        // Zero is rejected as well, so the smallest accepted interval is 1 ms.
        if (DelayMs < 1)
        {
            return InvalidParameterValueResult(nameof(DelayMs), DelayMs, "parameter cannot be negative");
        }

        // PrefetchSize is unsigned, so a missing value is what fails here and 0 passes.
        if (!PrefetchSize.HasValue || PrefetchSize.Value < 0)
        {
            return InvalidParameterValueResult(nameof(PrefetchSize), PrefetchSize, "parameter cannot be empty or negative");
        }

        // PrefetchCount is unsigned too, so a missing value fails and 0 passes.
        if (!PrefetchCount.HasValue || PrefetchCount.Value < 0)
        {
            return InvalidParameterValueResult(nameof(PrefetchCount), PrefetchCount, "parameter cannot be empty or negative");
        }

        // AutoAck must be present, and either true or false is accepted.
        if (!AutoAck.HasValue)
        {
            return InvalidParameterValueResult(nameof(AutoAck), AutoAck, "parameter cannot be empty");

        }

        // Reached only when every check above has passed.
        return Result.Ok<Unit, string>(default);
    }

    /// <summary>
    /// Yields the values that decide equality, in a fixed order. Two option objects match only when
    /// their sequences agree position by position, so a change in order or count changes the
    /// result.
    /// </summary>
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return Enabled;

        // A null string is yielded as an empty string, so null and "" compare as equal.
        yield return Name ?? string.Empty;
        yield return VirtualHost ?? string.Empty;
        yield return QueueName ?? string.Empty;
        yield return ExchangeName ?? string.Empty;
        yield return Type ?? string.Empty;
        // Missing prefetch and ack values are yielded as 0 and false, so a null PrefetchSize
        // equals an explicit 0.
        yield return PrefetchSize ?? 0;
        yield return PrefetchCount ?? 0;
        yield return AutoAck ?? false;
        yield return DelayMs;

        // Only one of the two groups is yielded. With SSL on, the certificate fields count and
        // Username/Password do not, so two SSL consumers that differ only in Password compare as
        // equal. With SSL off, the reverse holds.
        if (SslEnabled)
        {
            // SslEnabled is yielded only when true. This puts an extra element in the sequence
            // that separates the SSL shape from the credential shape.
            yield return SslEnabled;
            yield return SslCertPath ?? string.Empty;
            yield return SslCertPassphrase ?? string.Empty;
            yield return SslServerName ?? string.Empty;
        }
        else
        {
            yield return Username ?? string.Empty;
            yield return Password ?? string.Empty;
        }

        // With no endpoint list, the top-level host and port stand in for it.
        if (Endpoints == null || Endpoints.Count == 0)
        {
            // NOTE: С обратной совместимостью - если пользователь не задал список endpoint-ов,
            // то конкатенируем старые значения поодиночке
            yield return Hostname ?? string.Empty;
            // A null top-level Port is yielded as -1.
            yield return Port ?? -1;
        }
        else
        {
            // Endpoints are yielded in list order, so the same endpoints in a different order make
            // the options unequal.
            foreach (RabbitMqEndpointOptions endpoint in Endpoints)
            {
                // A null entry still takes one position as 0, so the positions of the entries
                // after it stay in line.
                if (endpoint == null)
                {
                    yield return 0;
                    continue;
                }

                yield return endpoint.Hostname ?? string.Empty;
                // An endpoint's null Port is yielded as 0, not -1 as for the top-level Port.
                yield return endpoint.Port ?? 0;
                yield return endpoint.SslEnabled;
                // Certificate fields count only for endpoints that have SSL on. With SSL off, they
                // do not affect equality.
                if (endpoint.SslEnabled)
                {
                    yield return endpoint.SslCertPath ?? string.Empty;
                    yield return endpoint.SslServerName ?? string.Empty;
                    yield return endpoint.SslCertPassphrase ?? string.Empty;
                }
            }
        }
    }

    /// <summary>Имя потребителя.</summary>
    /// <example><code>consumer1</code></example>
    [JsonPropertyName("Name")]
    public string Name { get; set; } = NameDefault;

    /// <summary>Имя пользователя для подключения к RabbitMQ.</summary>
    /// <example><code>admin</code></example>
    [JsonPropertyName("Username")]
    public string Username { get; set; } = UserNameDefault;

    /// <summary>Пароль пользователя для подключения к RabbitMQ.</summary>
    /// <example><code>secure_password#123</code></example>
    [JsonPropertyName("Password")]
    public string Password { get; set; } = PasswordDefault;

    /// <summary>Имя виртуального хоста, к которому потребитель подключается по умолчанию.</summary>
    /// <example><code>/</code></example>
    [JsonPropertyName("VirtualHost")]
    public string VirtualHost { get; set; } = VirtualHostDefault;

    /// <summary>Имя хоста сервера RabbitMQ.</summary>
    /// <example><code>rabbit-server</code></example>
    [JsonPropertyName("Hostname")]
    public string Hostname { get; set; } = HostNameDefault;

    /// <summary>Порт сервера RabbitMQ</summary>
    /// <example><code>5672</code></example>
    [JsonPropertyName("Port")]
    public int? Port { get; set; } = PortDefault;

    /// <summary>Размер буфера сообщений, которые требуется обработать за один раз, в байтах. <see href="https://duckduckgo.com/?q=qos+prefetch+size&t=brave&ia=web">Ссылка для разъяснения</see>. По умолчанию равен 0 — неограниченный размер.</summary>
    /// <example><code>0</code></example>
    [JsonPropertyName("PrefetchSize")]
    public uint? PrefetchSize { get; set; } = PrefetchSizeDefault;

    /// <summary>Количество сообщений, которые требуется обработать за один раз. Значение 0 неэквивалентно настройке PrefetchSize равной 0.</summary>
    /// <example><code>1</code></example>
    [JsonPropertyName("PrefetchCount")]
    public ushort? PrefetchCount { get; set; } = PrefetchCountDefault;

    /// <summary>Включает автоматическое подтверждение успешной обработки сообщения.</summary>
    /// <example><code>false</code></example>
    [JsonPropertyName("AutoAck")]
    public bool? AutoAck { get; set; } = AutoAckDefault;

    /// <summary>Интервал проверки появления новых сообщений (мс)</summary>
    /// <example><code>5000</code></example>
    [JsonPropertyName("DelayMs")]
    public long DelayMs { get; set; } = DelayMsDefault;

    /// <summary>Список конечных точек брокера.</summary>
    [JsonPropertyName("Endpoints")]
    public List<RabbitMqEndpointOptions> Endpoints { get; set; } = new();
}
