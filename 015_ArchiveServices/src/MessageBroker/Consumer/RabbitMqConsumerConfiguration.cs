/*
 * Turns one RabbitMQ consumer's options into a settings object and renders it as indented JSON for
 * logs, with the password and certificate passphrase left out. Create validates the options first.
 * It then builds the endpoint list either from the top-level host, port and SSL fields or from the
 * per-endpoint list, trimming strings along the way. The nested types describe each broker
 * endpoint and its optional SSL parameters.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Archive.Configuration.Options;
using NortaVio.Archive.Base;

namespace Archive.Services.MessageBroker.Consumer;

public class RabbitMqConsumerConfiguration
{
    /// <summary>
    /// The expression body builds a new options object on every access. Its resolver applies
    /// HideSecrets to each type contract it creates.
    /// </summary>
    private static JsonSerializerOptions PrettyPrintJsonSerializerOptions => new()
    {
        WriteIndented = true,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers = { HideSecrets },
        },
    };

    public required bool Enabled { get; init; }

    public required string Name { get; init; }

    public required string Username { get; init; }

    public required string Password { get; init; }

    public required string VirtualHost { get; init; }

    public required string QueueName { get; init; }

    public required string ExchangeName { get; init; }

    public required bool ShouldSilenceSslPortWarning { get; init; }

    public required ConsumerType Type { get; init; }

    public required long DelayMs { get; init; }

    public required uint PrefetchSize { get; init; }

    public required ushort PrefetchCount { get; init; }

    public required bool AutoAck { get; init; }

    public required List<RabbitMqEndpoint> Endpoints { get; init; }

    /// <summary>
    /// A failed Validate returns its error text as Err and builds nothing. The `!.Value` reads
    /// below assume Port, PrefetchSize, PrefetchCount and AutoAck are present once validation
    /// succeeds.
    /// </summary>
    public static Result<RabbitMqConsumerConfiguration, string> Create(RabbitMqConsumerOptions options)
    {
        var validateResult = options.Validate();
        if (validateResult.IsErr)
        {
            return Result.Err<RabbitMqConsumerConfiguration, string>(validateResult.Error);
        }

        List<RabbitMqEndpoint> endpoints;
        // A null or empty endpoint list makes the top-level Hostname, Port and SSL fields form a
        // single endpoint. A non-empty list leaves those top-level fields unused.
        if (options.Endpoints == null || options.Endpoints.Count == 0)
        {
            RabbitMqEndpoint[] ep =
            [
                new()
                {
                    Hostname = options.Hostname.Trim(),
                    Port = options.Port!.Value,
                    SslConfiguration = new RabbitMqSslConfiguration
                    {
                        Enabled = options.SslEnabled,
                        Parameters = options.SslEnabled
                            ? Option.Some(new RabbitMqSslParameters
                                {
                                    CertPassphrase = options.SslCertPassphrase,
                                    CertPath = options.SslCertPath.Trim(),
                                    ServerName = options.SslServerName.Trim(),
                                }
                            )
                            : Option.None<RabbitMqSslParameters>(),
                    },
                },
            ];
            endpoints = ep.ToList();
        }
        else
        {
            endpoints = options.Endpoints
                .Select(x => new RabbitMqEndpoint
                    {
                        Hostname = x.Hostname.Trim(),
                        Port = x.Port!.Value,
                        SslConfiguration = new RabbitMqSslConfiguration
                        {
                            Enabled = x.SslEnabled,
                            Parameters = x.SslEnabled
                                ? Option.Some(new RabbitMqSslParameters
                                    {
                                        CertPassphrase = x.SslCertPassphrase,
                                        CertPath = x.SslCertPath.Trim(),
                                        ServerName = x.SslServerName.Trim(),
                                    }
                                )
                                : Option.None<RabbitMqSslParameters>(),
                        },
                    }
                )
                .ToList();
        }


        // Type is parsed case-insensitively; a string matching no enum member makes Enum.Parse
        // throw instead of returning Err. Password is trimmed like the other strings, so leading
        // or trailing spaces in it are dropped.
        return Result.Ok<RabbitMqConsumerConfiguration, string>(new RabbitMqConsumerConfiguration
        {
            Name = options.Name.Trim(),
            Username = options.Username.Trim(),
            Password = options.Password.Trim(),
            VirtualHost = options.VirtualHost.Trim(),
            QueueName = options.QueueName.Trim(),
            ExchangeName = options.ExchangeName.Trim(),
            Type = Enum.Parse<ConsumerType>(options.Type, true),
            Enabled = options.Enabled,
            DelayMs = options.DelayMs,
            PrefetchSize = options.PrefetchSize!.Value,
            PrefetchCount = options.PrefetchCount!.Value,
            AutoAck = options.AutoAck!.Value,
            ShouldSilenceSslPortWarning = options.SilenceSslPortWarning,
            Endpoints = endpoints,
        });
    }

    public override string ToString()
    {
        return JsonSerializer.Serialize(this, PrettyPrintJsonSerializerOptions);
    }

    /// <summary>
    /// Runs for every type the resolver describes, including the nested endpoint and SSL types. A
    /// property named Password or CertPassphrase on any of them is never written. With no naming
    /// policy set, JSON names equal the C# names compared here.
    /// </summary>
    private static void HideSecrets(JsonTypeInfo typeInfo)
    {
        foreach (var property in typeInfo.Properties)
        {
            if (property.Name is nameof(Password) or nameof(RabbitMqSslParameters.CertPassphrase))
            {
                property.ShouldSerialize = (_, _) => false;
            }
        }
    }

    public class RabbitMqSslConfiguration
    {
        public required bool Enabled { get; set; }

        /// <summary>
        /// In objects built by Create, this holds values only when Enabled is true.
        /// </summary>
        public required Option<RabbitMqSslParameters> Parameters { get; set; } = Option.None<RabbitMqSslParameters>();
    }

    public class RabbitMqSslParameters
    {
        public required string CertPath { get; init; }

        public required string CertPassphrase { get; init; }

        public required string ServerName { get; init; }
    }

    /// <summary>
    /// Port is stored as a plain int, already unwrapped from the options.
    /// </summary>
    public class RabbitMqEndpoint
    {
        public required string Hostname { get; init; }

        public required int Port { get; init; }

        public required RabbitMqSslConfiguration SslConfiguration { get; init; }
    }
}
