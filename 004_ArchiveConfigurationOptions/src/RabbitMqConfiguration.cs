/*
 * Holds the broker connection settings as mutable properties with defaults, so JSON
 * deserialization can fill them by the names given in JsonPropertyName. Validate walks the
 * properties in a fixed order and stops at the first bad value, returning an error result that
 * names that property. Only when SslEnabled is true does it read the file system and load the
 * certificate. GetEqualityComponents yields the connection strings that value comparison uses, and
 * ToString writes the object as JSON. SectionName and Name both give the same fixed key for these
 * settings.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using NortaVio.Archive.Base;
using static NortaVio.Archive.Base.Result;

namespace Archive.Configuration.Options
{
    /// <summary>
    /// Параметры подключения к очереди RabbitMQ
    /// </summary>
    public class RabbitMqConfiguration
        : ValueObject
        , IValidatableOptions
        , IOptionsWithSection
        , IOptionsWithName
    {
        /// <summary>
        /// Адрес сервера RabbitMQ
        /// </summary>
        [JsonPropertyName("Hostname")]
        public string Hostname { get; set; } = "localhost";

        /// <summary>
        /// Наименование очереди
        /// </summary>
        [JsonPropertyName("QueueName")]
        public string QueueName { get; set; } = null;

        /// <summary>
        /// Наименование пользователя
        /// </summary>
        [JsonPropertyName("UserName")]
        public string UserName { get; set; } = "nortavio_app";

        /// <summary>
        /// Пароль пользователя
        /// </summary>
        [JsonPropertyName("Password")]
        public string Password { get; set; } = "<password>";

        /// <summary>
        /// Наименование корневого виртуального узла.
        /// </summary>
        [JsonPropertyName("VirtualHost")]
        public string VirtualHost { get; set; } = "archive";

        /// <summary>
        /// Порт для подключения к RabbitMQ
        /// </summary>
        [JsonPropertyName("Port")]
        public int Port { get; set; } = 5672;

        /// <summary>
        /// Адрес API сервера RabbitMQ
        /// </summary>
        [JsonPropertyName("ApiAddress")]
        public string ApiAddress { get; set; } = "http://localhost:15672";

        /// <summary>
        /// Имя обменника
        /// </summary>
        [JsonPropertyName("Exchange")]
        public string Exchange { get; set; } = null;

        /// <summary>
        /// имя параметра конфигурации с адресом API
        /// </summary>
        public const string ApiAddressParameterName = "ApiAddress";

        /// <summary>
        /// Включен ли SSL
        /// </summary>
        [JsonPropertyName("SslEnabled")]
        public bool SslEnabled { get; set; } = SslEnabledDefault;

        /// <summary>
        /// Путь к сертификату для SSL
        /// </summary>
        [JsonPropertyName("SslCertPath")]
        public string SslCertPath { get; set; } = SslCertPathDefault;

        /// <summary>
        /// Пароль сертификата для SSL
        /// </summary>
        [JsonPropertyName("SslCertPassphrase")]
        public string SslCertPassphrase { get; set; } = SslCertPassphraseDefault;

        /// <summary>
        /// Предполагаемое имя хоста
        /// </summary>
        [JsonPropertyName("SslServerName")]
        public string SslServerName { get; set; } = SslServerNameDefault;

        /// <summary>
        /// Включен ли SSL by default
        /// </summary>
        public const bool SslEnabledDefault = false;

        /// <summary>
        /// Путь к сертификату для SSL by default
        /// </summary>
        public const string SslCertPathDefault = null;

        /// <summary>
        /// Пароль сертификата для SSL by default
        /// </summary>
        public const string SslCertPassphraseDefault = null;

        /// <summary>
        /// Предполагаемое имя хоста (null - не проверять) by default
        /// </summary>
        public const string SslServerNameDefault = null;

        /// <inheritdoc/>
        protected override IEnumerable<object> GetEqualityComponents()
        {
            // Port and the SSL settings are not yielded here, so they play no part in comparison.
            yield return Hostname;
            // Nullable values are yielded as empty strings, so a null QueueName and an empty one
            // give the same component; ApiAddress and Exchange are treated the same way below.
            yield return QueueName ?? string.Empty;
            yield return UserName;
            yield return Password;
            yield return VirtualHost;
            yield return ApiAddress ?? string.Empty;
            yield return Exchange ?? string.Empty;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Uses the default serializer options, so property names come from the
            // JsonPropertyName attributes, and constants and static members are not written.
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Название секции конфигурации
        /// </summary>
        public static string SectionName => "RabbitMq";

        /// <summary>
        /// Название конфигурации
        /// </summary>
        public static string Name => "RabbitMq";

        /// <inheritdoc/>
        public Result<Unit, string> Validate()
        {
            // Checks run in this order and the first failure is returned without looking at later
            // values, so with both Hostname and UserName blank only Hostname is reported.
            if (string.IsNullOrWhiteSpace(Hostname))
                return CommonErrors.InvalidParameterValueResult(nameof(Hostname), Hostname, "parameter cannot be empty");
            // QueueName may stay null, but a set value must contain a non-space character: null
            // passes, while "" and "  " fail.
            if (string.IsNullOrWhiteSpace(QueueName) && QueueName is not null)
                return CommonErrors.InvalidParameterValueResult(nameof(QueueName), QueueName, "parameter cannot be empty if it is not null");
            if (string.IsNullOrWhiteSpace(UserName))
                return CommonErrors.InvalidParameterValueResult(nameof(UserName), UserName, "parameter cannot be empty");
            if (string.IsNullOrWhiteSpace(Password))
                return CommonErrors.InvalidParameterValueResult(nameof(Password), Password, "parameter cannot be empty");
            if (string.IsNullOrWhiteSpace(VirtualHost))
                return CommonErrors.InvalidParameterValueResult(nameof(VirtualHost), VirtualHost, "parameter cannot be empty");
            // The reported name comes from ApiAddressParameterName, whose text matches the
            // property name.
            if (string.IsNullOrWhiteSpace(ApiAddress))
                return CommonErrors.InvalidParameterValueResult(ApiAddressParameterName, ApiAddress, "parameter cannot be empty");
            // Exchange follows the same rule as QueueName: null is allowed, but blank text is not.
            if (string.IsNullOrWhiteSpace(Exchange) && Exchange is not null)
                return CommonErrors.InvalidParameterValueResult(nameof(Exchange), Exchange, "parameter cannot be empty if it is not null");
            // The SSL checks below run only when SslEnabled is true; otherwise the path,
            // passphrase and server name may hold any value.
            if (SslEnabled)
            {
                // File.Exists returns false for a null or empty path, so an unset SslCertPath
                // fails here, as does a path pointing to no file.
                if (!File.Exists(SslCertPath))
                    return CommonErrors.InvalidParameterValueResult(nameof(SslCertPath), SslCertPath, "SSL is requested, but the user certificate file is not specified or does not exist");
                if (string.IsNullOrWhiteSpace(SslCertPassphrase))
                    return CommonErrors.InvalidParameterValueResult(nameof(SslCertPassphrase), SslCertPassphrase, "SSL is requested, but PFX password is not specified for use certificate");
                try
                {
                    // Loading the certificate with the passphrase is the test itself; the using
                    // declaration disposes the object at once, and nothing is kept.
                    using var certificate = new X509Certificate2(SslCertPath, SslCertPassphrase);
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    return CommonErrors.InvalidParameterValueResult(nameof(SslCertPassphrase), SslCertPassphrase, "invalid password for PFX");
                }
                // The server name is checked last, only after the certificate has loaded.
                if (string.IsNullOrWhiteSpace(SslServerName))
                    return CommonErrors.InvalidParameterValueResult(nameof(SslServerName), SslServerName, "SSL is requested, but SAN is not specified. NOTE: if multiple servers are used, their certificates MUST all include the same SAN (there can be multiple SANs in one server certificate)");
            }
            // Success carries the default Unit value, since there is nothing to return beyond the
            // absence of an error.
            return Ok<Unit, string>(default);
        }
    }
}
