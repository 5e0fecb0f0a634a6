/*
 * Holds connection settings for a RabbitMQ broker. The broker is described either as a single
 * host, through the top-level Hostname, Port and SSL fields, or as a list of endpoints that each
 * carry their own host, port and SSL fields. A non-empty Endpoints list switches both equality and
 * validation to the per-endpoint fields. Validate also opens each configured PFX certificate with
 * its passphrase to prove it loads, so it reads the file system. ToString renders the options as
 * JSON.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using NortaVio.Archive.Base;
using System.Security.Cryptography.X509Certificates;

namespace Archive.Configuration.Options;

public class RabbitMqOptionsLegacy
    : ValueObject, IValidatableOptions, IOptionsWithSection, IOptionsWithName
{
    /// <summary>
    /// Queue, virtual host, API address, exchange and credentials always take part in equality,
    /// with null strings coalesced to empty. SumQueueStatus is not compared.
    /// </summary>
    protected override IEnumerable<object> GetEqualityComponents()
    {
        yield return QueueName ?? string.Empty;
        yield return VirtualHost ?? string.Empty;
        yield return ApiAddress ?? string.Empty;
        yield return Exchange ?? string.Empty;
        yield return Username ?? string.Empty;
        yield return Password ?? string.Empty;

        // A null list and an empty list are treated alike: both select the single-host components.
        if (Endpoints == null || Endpoints.Count == 0)
        {
            yield return Hostname ?? string.Empty;
            yield return Port;
            // SSL fields are added only while SSL is on, so two single-host settings with SSL off
            // compare equal even if their certificate paths or passphrases differ.
            if (SslEnabled)
            {
                yield return SslEnabled;
                yield return SslCertPath ?? string.Empty;
                yield return SslCertPassphrase ?? string.Empty;
                yield return SslServerName ?? string.Empty;
            }
        }
        else
        {
            // Components are emitted in list order, so the same endpoints in a different order
            // compare unequal.
            foreach (var ep in Endpoints)
            {
                if (ep == null)
                {
                    // A null entry contributes a single 0 so that it still takes up a position.
                    // For example, [null, A] yields one more component than [A], and the two
                    // compare unequal.
                    yield return 0;
                    continue;
                }
                yield return ep.Hostname ?? string.Empty;
                // A missing port is compared as 0.
                yield return ep.Port ?? 0;
                // Unlike the single-host branch, each endpoint's SSL flag is always a component,
                // while its certificate fields are added only when the flag is true.
                yield return ep.SslEnabled;
                if (ep.SslEnabled)
                {
                    yield return ep.SslCertPath ?? string.Empty;
                    yield return ep.SslServerName ?? string.Empty;
                    yield return ep.SslCertPassphrase ?? string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Converts the value of the current RabbitMqOptions object to its equivalent JSON notation.
    /// </summary>
    /// <returns> JSON object. </returns>
    public override string ToString() =>
        RabbitMqSecrets.ToMaskedJson(this);

    /// <summary>
    /// Gets the key associated with this configuration instance, if any.
    /// </summary>
    public static string SectionName => "RabbitMq";

    /// <summary>
    /// Name and SectionName both return the key "RabbitMq".
    /// </summary>
    public static string Name => "RabbitMq";
    /// <summary>
    /// Specifies the name of the parameter to which line is responsible Api Address.
    /// </summary>
    public const string ApiAddressParameterName = "ApiAddress";

    /// <summary>
    /// Specifies the default value for the <see cref="Port"/> configuration value.
    /// </summary>
    /// <remarks>
    /// Default port is 5672.
    /// </remarks>
    public const int PortDefault = 5672;

    /// <summary>
    /// Specifies the default value of the <see cref="SslEnabled"/> option from RabbitMq configuration.
    /// </summary>
    /// <remarks>
    /// The default value for SSL Enabled is false.
    /// </remarks>
    public const bool SslEnabledDefault = false;

    /// <summary>
    /// Specifies the default value of the <see cref="SslCertPath"/> option from RabbitMq configuration.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The default path is null.
    /// </para>
    /// <para>
    /// If SSL is not configured on the archive application side, this option will not receive the path to
    /// the user certificate and will continue to have the value null.
    /// </para>
    /// </remarks>
    public const string? SslCertPathDefault = null;

    /// <summary>
    /// Specifies the default value of the <see cref="SslCertPassphrase"/> option from RabbitMq configuration.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The default passphrase is null.
    /// </para>
    /// <para>
    /// If SSL is not configured on the archive application side, this option will not receive the passphrase of
    /// the user certificate and will continue to have the value null.
    /// </para>
    /// </remarks>
    public const string? SslCertPassphraseDefault = null;

    /// <summary>
    /// Specifies the default value of the <see cref="SslServerName"/> option from RabbitMq configuration.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The default Subject Alternative Name is null.
    /// </para>
    /// <para>
    /// If SSL is not configured on the archive application side, this option will not receive
    /// the Subject Alternative Name and will continue to have the value null.
    /// </para>
    /// </remarks>
    public const string? SslServerNameDefault = null;
    /// <summary>
    /// Gets or sets the parameter, which indicates summary status of all queues.
    /// </summary>
    /// <value>
    /// Default value is false.
    /// </value>
    public bool SumQueueStatus { get; set; } = false;

    /// <summary>
    /// Gets or sets the queue name.
    /// </summary>
    [JsonPropertyName("QueueName")]
    public string? QueueName { get; set; }

    /// <summary>
    /// Gets or sets the exchange name.
    /// </summary>
    [JsonPropertyName("Exchange")]
    public string? Exchange { get; set; }

    /// <summary>
    /// Gets or sets the SSL enabling flag.
    /// </summary>
    /// <example>Default SSL enabled flag: false</example>
    [JsonPropertyName("SslEnabled")]
    public bool SslEnabled { get; set; } = SslEnabledDefault;

    /// <summary>
    /// Gets or sets the path to the PFX user certificate file.
    /// Must be specified if <see cref="SslEnabled"/> is set to true
    /// </summary>
    /// <remarks>
    /// Certificate may be self-signed, but the client must have a copy of the certificate from the rabbit server,
    /// and the rabbit server must have a copy of the user certificate.
    /// </remarks>
    [JsonPropertyName("SslCertPath")]
    public string? SslCertPath { get; set; } = SslCertPathDefault;

    /// <summary>
    /// Gets or sets the password for PFX user certificate file.
    /// Must be specified if <see cref="SslEnabled"/> is set to true and PFX password was set during its issue.
    /// </summary>
    [JsonPropertyName("SslCertPassphrase")]
    public string? SslCertPassphrase { get; set; } = SslCertPassphraseDefault;

    /// <summary>
    /// Gets or sets the Subject Alternative Name to use for user certificate. Must be specified if <see cref="SslEnabled"/> is set to true
    /// </summary>
    [JsonPropertyName("SslServerName")]
    public string? SslServerName { get; set; } = SslServerNameDefault;
    /// <summary>
    /// Gets the parameters validation result for further mapping to HTTP response in the API part
    /// </summary>
    /// <returns>Capsule with or without Error</returns>
    public Result<Unit, string> Validate()
    {
        // This check runs before the branch on Endpoints, so the top-level Hostname must be
        // non-blank even when endpoints are listed; the default "localhost" satisfies it.
        if (string.IsNullOrWhiteSpace(Hostname))
        {
            return CommonErrors.InvalidParameterValueResult(nameof(Hostname), Hostname,
                "parameter cannot be empty");
        }
        // QueueName is optional: null passes, but an empty or whitespace-only value fails.
        if (QueueName is not null && QueueName.Trim() == string.Empty)
        {
            return CommonErrors.InvalidParameterValueResult(nameof(QueueName), QueueName,
                "parameter cannot be empty if it is not null");
        }
        // Username, Password, VirtualHost and ApiAddress are required and are checked in that
        // order; null, empty or whitespace values all fail.
        if (string.IsNullOrWhiteSpace(Username))
        {
            return CommonErrors.InvalidParameterValueResult(nameof(Username), Username,
                "parameter cannot be empty");
        }
        if (string.IsNullOrWhiteSpace(Password))
        {
            return CommonErrors.InvalidParameterValueResult(nameof(Password), Password,
                "parameter cannot be empty");
        }
        if (string.IsNullOrWhiteSpace(VirtualHost))
        {
            return CommonErrors.InvalidParameterValueResult(nameof(VirtualHost), VirtualHost,
                "parameter cannot be empty");
        }
        if (string.IsNullOrWhiteSpace(ApiAddress))
        {
            return CommonErrors.InvalidParameterValueResult(nameof(ApiAddress), ApiAddress,
                "parameter cannot be empty");
        }
        // Exchange follows the same rule as QueueName: null is allowed, but a blank value fails.
        if (Exchange is not null && Exchange.Trim() == string.Empty)
        {
            return CommonErrors.InvalidParameterValueResult(nameof(Exchange), Exchange,
                "parameter cannot be empty if it is not null");
        }
        // Null or empty Endpoints selects the single-host checks, which use the top-level fields;
        // the default empty list makes this the usual path.
        if (Endpoints == null || Endpoints.Count == 0)
        {
            if (string.IsNullOrWhiteSpace(Hostname))
            {
                return CommonErrors.InvalidParameterValueResult(nameof(Hostname), Hostname,
                    "parameter cannot be empty");
            }
            // With SSL off, the certificate, passphrase and server name are not examined at all.
            if (SslEnabled)
            {
                // File.Exists returns false for a null or empty path as well as for a missing
                // file, so an unset SslCertPath fails here.
                if (!File.Exists(SslCertPath))
                {
                    return CommonErrors.InvalidParameterValueResult(nameof(SslCertPath), SslCertPath,
                        "SSL is requested, but the user certificate file is not specified or does not exist");
                }
                // A passphrase is required whenever SSL is on, so a PFX issued without one fails
                // this check.
                if (string.IsNullOrWhiteSpace(SslCertPassphrase))
                {
                    return CommonErrors.InvalidParameterValueResult(nameof(SslCertPassphrase), SslCertPassphrase,
                        "SSL is requested, but PFX password is not specified for use certificate");
                }
                // Loads the PFX with the passphrase only as a test and disposes it at once;
                // nothing from the certificate is kept.
                try
                {
                    using (new X509Certificate2(SslCertPath!, SslCertPassphrase))
                    {
                    }
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    // Any CryptographicException raised while loading is reported against the
                    // passphrase.
                    return CommonErrors.InvalidParameterValueResult(nameof(SslCertPassphrase), "***",
                        "invalid password for PFX");
                }

                // The server name is checked last, after the certificate has loaded.
                if (string.IsNullOrWhiteSpace(SslServerName))
                {
                    return CommonErrors.InvalidParameterValueResult(nameof(SslServerName), SslServerName,
                        "SSL is requested, but SAN is not specified. NOTE: if multiple servers are used, their certificates MUST all include the same SAN (there can be multiple SANs in one server certificate)");
                }
            }
        }
        else
        {
            // Endpoints are checked in list order, and the first failing one stops validation. The
            // top-level Port and SSL fields are not examined on this path.
            foreach (var endpoint in Endpoints)
            {
                if (endpoint == null)
                {
                    return CommonErrors.InvalidParameterValueResult(nameof(Endpoints), endpoint,
                        "endpoint cannot be null");
                }
                if (string.IsNullOrWhiteSpace(endpoint.Hostname))
                {
                    return CommonErrors.InvalidParameterValueResult(nameof(endpoint.Hostname), endpoint.Hostname,
                        "parameter cannot be empty");
                }
                // Port is nullable per endpoint and must be set; any value, including 0, passes.
                if (!endpoint.Port.HasValue)
                {
                    return CommonErrors.InvalidParameterValueResult(nameof(endpoint.Port), endpoint.Port,
                        "parameter cannot be empty");
                }
                // The per-endpoint SSL checks run in the same order as the single-host ones: the
                // file exists, the passphrase is non-blank, the PFX loads, and the server name is
                // non-blank.
                if (endpoint.SslEnabled)
                {
                    if (!File.Exists(endpoint.SslCertPath))
                    {
                        return CommonErrors.InvalidParameterValueResult(nameof(SslCertPath), endpoint.SslCertPath,
                            "SSL is requested, but the user certificate file is not specified or does not exist");
                    }
                    if (string.IsNullOrWhiteSpace(endpoint.SslCertPassphrase))
                    {
                        return CommonErrors.InvalidParameterValueResult(nameof(SslCertPassphrase),
                            endpoint.SslCertPassphrase,
                            "SSL is requested, but PFX password is not specified for use certificate");
                    }
                    try
                    {
                        // Each SSL endpoint's PFX is opened in turn, so validation reads every
                        // certificate file listed.
                        using (new X509Certificate2(endpoint.SslCertPath!, endpoint.SslCertPassphrase))
                        {
                        }
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        return CommonErrors.InvalidParameterValueResult(nameof(SslCertPassphrase),
                            "***",
                            "invalid password for PFX");
                    }

                    // An endpoint with SSL on must name its server; endpoints with SSL off skip
                    // all certificate checks and the loop moves on.
                    if (string.IsNullOrWhiteSpace(endpoint.SslServerName))
                    {
                        return CommonErrors.InvalidParameterValueResult(nameof(SslServerName), endpoint.SslServerName,
                            "SSL is requested, but SAN is not specified. NOTE: if multiple servers are used, their certificates MUST all include the same SAN (there can be multiple SANs in one server certificate)");
                    }
                }
            }
        }

        // Reached only when every check that applies to the chosen branch has passed.
        return Result.Ok<Unit, string>(default(Unit));
    }

    /// <summary>
    /// Gets or sets the hostname to the RabbitMq.
    /// </summary>
    /// <example>Example: localhost.</example>
    [JsonPropertyName("Hostname")]
    public string? Hostname { get; set; } = "localhost";

    /// <summary>
    /// Gets or sets the Username to connect to the RabbitMq.
    /// </summary>
    [JsonPropertyName("Username")]
    public string? Username { get; set; } = "nortavio_app";

    /// <summary>
    /// Gets or sets the password to connect to the RabbitMq.
    /// </summary>
    [JsonPropertyName("Password")]
    public string? Password { get; set; } = "<rabbitmq-password>";

    /// <summary>
    /// Gets or sets the VirtualHost configuration value.
    /// </summary>
    [JsonPropertyName("VirtualHost")]
    public string? VirtualHost { get; set; } = "archive";

    /// <summary>
    /// Gets or sets the ApiAddress configuration value.
    /// </summary>
    [JsonPropertyName("ApiAddress")]
    public string? ApiAddress { get; set; } = "http://localhost:15672";

    /// <summary>
    /// Gets or sets the port configuration value.
    /// </summary>
    /// <value>The port of the RabbitMq instance, by default 5672.</value>
    [JsonPropertyName("Port")]
    public int Port { get; set; } = PortDefault;

    /// <summary>
    /// Gets or sets the Endpoints configuration value.
    /// </summary>
    [JsonPropertyName("Endpoints")]
    public List<RabbitMqEndpointOptions>? Endpoints { get; set; } = new List<RabbitMqEndpointOptions>();
}
