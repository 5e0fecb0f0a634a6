/*
 * Opens one RabbitMQ connection per enabled consumer during construction, then Setup attaches a
 * type-specific callback to each consumer. The constructor parses every configuration before
 * connecting. For each enabled one it builds TLS-aware endpoints, sets credentials and connects; a
 * failure disposes the connections opened so far and rethrows. Setup and Reset walk the consumers
 * created by the constructor and stop at the first failing step, returning its Err.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RabbitMQ.Client;
using NortaVio.Archive.Base;

namespace Archive.Services.MessageBroker.Consumer;

internal class RabbitMqConsumerManager : IConsumerManager
{
    private readonly ILogger<RabbitMqConsumerManager> _logger;
    private readonly List<RabbitMqConsumerConfiguration> _configurations;
    private readonly List<RabbitMqConsumer> _consumers;
    private readonly ICallbackManager _callbacks;

    public RabbitMqConsumerManager(
        IOptions<RabbitMqConnectionCollectionOptions> options, ILogger<RabbitMqConsumerManager> logger,
        ICallbackManager callbackManager
    )
    {
        _logger = logger;
        _callbacks = callbackManager;

        // A missing Consumers section counts as empty: construction succeeds and Setup later
        // returns Err.
        var consumerOptions = options.Value.Consumers ?? [];
        _configurations = new List<RabbitMqConsumerConfiguration>(consumerOptions.Count);
        _consumers = new List<RabbitMqConsumer>(_configurations.Count);

        // Every entry is parsed before any connection opens, so a bad entry throws while there is
        // still nothing to dispose.
        foreach (var consumerOp in consumerOptions)
        {
            var configurationResult = RabbitMqConsumerConfiguration.Create(consumerOp);

            if (configurationResult.IsErr)
            {
                _logger.LogError(
                    "Ошибка при настройке consumer. Не удалось прочитать настройки из конфигурационного файла. Подробности: {errorMessage}",
                    configurationResult.Error
                );
                throw new Exception($"Ошибка при настройке consumer: {configurationResult.Error}");
            }

            _configurations.Add(configurationResult.Value);
        }

        foreach (var configuration in _configurations)
        {
            // Disabled configurations stay in _configurations and count toward Setup's non-empty
            // check, but they get no connection. With two disabled entries, Setup passes that
            // check, finds no consumers and returns Ok without registering anything.
            if (!configuration.Enabled)
            {
                _logger.LogInformation(
                    "Consumer {consumerName} типа {consumerType} выключен. Его настройка пропускается.",
                    configuration.Name, configuration.Type
                );
                continue;
            }


            // ToString leaves out Password and CertPassphrase, so this log line carries no
            // secrets.
            _logger.LogInformation("Найдено соединение:\n{@connectionOptions}", configuration.ToString());
            // A fresh factory per consumer keeps credentials and virtual host separate between
            // consumers. EXTERNAL is listed before PLAIN.
            var connectionFactory = new ConnectionFactory
            {
                DispatchConsumersAsync = true,
                AuthMechanisms =
                [
                    new ExternalMechanismFactory(),
                    new PlainMechanismFactory(),
                ],
            };

            var endpoints = configuration.Endpoints.Select(x =>
                {
                    SslOption sslOptions;

                    if (x.SslConfiguration.Enabled)
                    {
                        // This only logs; an SSL endpoint on 5672 is still used as configured
                        // unless the warning is silenced.
                        if (!configuration.ShouldSilenceSslPortWarning && x.Port == 5672)
                        {
                            _logger.LogWarning(
                                "SSL is enbaled, but the connection port is set to {defaultPort}, " +
                                "which is default for non-SSL connections. " +
                                "The default port for SSL connections is {defaultPortSsl}. " +
                                "Please change the port to a proper value by setting the {portParameterName} in consumer configuration. " +
                                "If you know what you're doing, you can silence this warning by seting {silenceParameterName} to {silenceParameterValue} in consumer settings.",
                                5672,
                                5671,
                                "Port",
                                "SilenceSslPortWarning", true
                            );
                        }

                        // The lambda runs inside ToList, so this throw leaves the constructor
                        // after closing the connections of consumers already created.
                        if (!x.SslConfiguration.Parameters.HasValue)
                        {
                            _logger.LogError("SSL usage requested, but SSL parameters not specified.");
                            DisposeConnections();
                            throw new InvalidOperationException("SSL usage requested, but SSL parameters not specified.");
                        }

                        // The protocol is fixed to TLS 1.2; certificate path, server name and
                        // passphrase come from the endpoint's parameters.
                        sslOptions = new SslOption
                        {
                            Enabled = true,
                            Version = System.Security.Authentication.SslProtocols.Tls12,
                            CertPath = x.SslConfiguration.Parameters.Value.CertPath,
                            ServerName = x.SslConfiguration.Parameters.Value.ServerName,
                            CertPassphrase = x.SslConfiguration.Parameters.Value.CertPassphrase,
                        };
                    }
                    else
                    {
                        sslOptions = new SslOption { Enabled = false};
                    }

                    return new AmqpTcpEndpoint(x.Hostname, x.Port, sslOptions);
                }
            ).ToList();

            // Credentials and virtual host apply to every endpoint of this consumer, since they
            // are set on the factory, not per endpoint.
            connectionFactory.UserName = configuration.Username;
            connectionFactory.Password = configuration.Password;
            connectionFactory.VirtualHost = configuration.VirtualHost;

            IConnection connection;
            try
            {
                // All endpoints go to one call, which yields a single connection to one of them.
                connection = connectionFactory.CreateConnection(endpoints);
            }
            catch
            {
                // Only connections of earlier consumers exist at this point; the failing one was
                // never created. A bare throw keeps the original exception and stack trace.
                DisposeConnections();
                throw;
            }
            // The consumer keeps the connection. The shown code disposes it only when construction
            // fails.
            var consumer = new RabbitMqConsumer(configuration, connection);
            _consumers.Add(consumer);
        }
    }

    /// <summary>
    /// Disposes only connections already stored in _consumers. It does not clear the list.
    /// </summary>
    private void DisposeConnections()
    {
        foreach (var consumer in _consumers)
        {
            consumer.Connection.Dispose();
        }
    }

    public Result<Unit, string> Setup(CancellationToken cancellationToken)
    {
        // The check counts configurations, not connected consumers, so a file with only disabled
        // entries passes.
        if (_configurations.Count == 0)
        {
            _logger.LogError(
                "В конфигурационном файле не найдено настроек для подключения к RabbitMQ.");
            return Result.Err<Unit, string>(
                "В конфигурационном файле не найдено настроек для подключения к RabbitMQ.");
        }

        foreach (var consumer in _consumers)
        {
            // A closed connection aborts Setup here; consumers handled earlier in the loop keep
            // their callbacks.
            if (!consumer.Connection.IsOpen)
            {
                _logger.LogError(
                    "Соединение с серверами [{hostname}] закрыто для consumer {consumerName} типа {consumerType}. Callback не будет зарегистрирован.",
                    string.Join(", ", consumer.Configuration.Endpoints.Select(x => $"{x.Hostname}:{x.Port}")), consumer.Configuration.Name, consumer.Configuration.Type
                );
                return Result.Err<Unit, string>("Не удалось подключиться к RabbitMQ. Соединение закрыто.");
            }

            _logger.LogInformation(
                "Consumer {consumerName} типа {consumerType} подключен к серверам [{hostname}]. Начало процесса регистрации callback.",
                consumer.Configuration.Name, consumer.Configuration.Type,
                string.Join(", ", consumer.Configuration.Endpoints.Select(x => $"{x.Hostname}:{x.Port}"))
            );

            // Each consumer is reset before its callback is set. A failed reset's Err is returned
            // unchanged.
            var resetResult = consumer.Reset();
            if (resetResult.IsErr)
            {
                _logger.LogError(
                    "Не удалось сбросить параметры {consumerName} типа {@consumerType}. Подробности: {errorMessage}",
                    consumer.Configuration.Name, consumer.Configuration.Type, resetResult.Error
                );
                return resetResult;
            }

            // The callback is looked up by consumer Type, so consumers of the same type get the
            // same lookup result.
            var callbackFuncResult = _callbacks.Get(consumer.Configuration.Type);
            if (callbackFuncResult.IsErr)
            {
                _logger.LogError(
                    "Не удалось получить callback типа {@consumerType}. Подробности: {errorMessage}",
                    consumer.Configuration.Type, callbackFuncResult.Error
                );
                return Result.Err<Unit, string>(callbackFuncResult.Error);
            }

            // The same cancellation token is handed to every consumer's callback registration.
            var setResult = consumer.SetCallback(callbackFuncResult.Value, cancellationToken);
            if (setResult.IsErr)
            {
                _logger.LogError(
                    "Не удалось установить callback для consumer {@consumerName} типа {@consumerType}. Подробности: {errorMessage}",
                    consumer.Configuration.Name, consumer.Configuration.Type, setResult.Error
                );
                return setResult;
            }

            _logger.LogInformation(
                "Callback успешно зарегистрирован для consumer {@consumerName} типа {@consumerType}.",
                consumer.Configuration.Name, consumer.Configuration.Type
            );
        }

        return Result.Ok<Unit, string>(new Unit());
    }

    /// <summary>
    /// Stops at the first failing consumer, so later consumers are not reset. Connections stay
    /// open.
    /// </summary>
    public Result<Unit, string> Reset()
    {
        foreach (var consumer in _consumers)
        {
            var resetResult = consumer.Reset();
            if (resetResult.IsErr)
            {
                _logger.LogError(
                    "Не удалось сбросить параметры {consumerName} типа {@consumerType}. Подробности: {errorMessage}",
                    consumer.Configuration.Name, consumer.Configuration.Type, resetResult.Error
                );
                return resetResult;
            }
        }

        return Result.Ok<Unit, string>(new Unit());
    }
}
