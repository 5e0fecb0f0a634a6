using System.Net.Http.Json;
using System.Text.Json;
using Archive.BL.NotificationLogic.Logging;
using Archive.DAL.UsersRepository;
using Archive.Services.MessageBroker.Consumer;

namespace Archive.BL.NotificationLogic;

/// <summary>
///     Notification manager. General implementation.
/// </summary>
/// <typeparam name="TMessage">The message that will be sent in the notification.</typeparam>
public class NotificationManager<TMessage> : INotificationManager<TMessage>
{
    /// <summary>
    ///     The HTTP client shared by all manager instances.
    /// </summary>
    private static readonly HttpClient SharedHttpClient = new HttpClient();

    /// <summary>
    ///     The HTTP client.
    /// </summary>
    protected readonly HttpClient HttpClient;

    /// <summary>
    ///     The archive user repository.
    /// </summary>
    protected readonly IUserRepository UserRepository;

    /// <summary>
    ///     The logger provider instance.
    /// </summary>
    private readonly INotificationManagerLogger _logger;

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="userRepository">The user repository.</param>
    /// <param name="logger">The logger provider instance.</param>
    public NotificationManager(IUserRepository userRepository, INotificationManagerLogger logger)
    {
        UserRepository = userRepository;
        _logger = logger;

        // All manager instances share one client, so Scoped registration does not create a new
        // client for each scope.
        HttpClient = SharedHttpClient;
    }

    /// <inheritdoc />
    public virtual Task<NotificationQueueMessage<TMessage>> DequeueNotification(string message)
    {
        // Deserialization is synchronous, so the result is wrapped with Task.FromResult.
        using (_logger.BeginFunctionScope(nameof(DequeueNotification)))
        {
            _logger.DebugFunctionBegin(nameof(DequeueNotification));
            _logger.DebugParameterReceived(nameof(message), message);

            NotificationQueueMessage<TMessage> result;
            try
            {
                // A JSON literal null deserializes to null, which is turned into an exception so
                // callers never get a null message.
                result =
                    JsonSerializer.Deserialize<NotificationQueueMessage<TMessage>>(message) ??
                    throw new InvalidOperationException("Ошибка при десериализации уведомления, полученного из очереди RabbitMQ.");
            }
            catch (Exception exception)
            {
                _logger.ErrorNotificationDeserialization(exception, serializedMessage: message);
                // Rethrows after logging so the consumer sees the failure; the raw message text is
                // written to the error log.
                throw;
            }

            _logger.DebugFunctionEnd(nameof(DequeueNotification));
            return Task.FromResult(result);
        }
    }

    /// <inheritdoc />
    public async virtual Task<NotificationResult> Notify(IConsumer consumer, NotificationQueueMessage<TMessage> notification)
    {
        using var _ = _logger.BeginFunctionScope(nameof(Notify));
        _logger.DebugFunctionBegin(nameof(Notify));

        // UserId must already be set here; a null UserId throws InvalidOperationException from
        // Value.
        string? notificationAddressString = await UserRepository.GetNotificationAddressOrDefaultAsync(notification.UserId!.Value);
        // No stored address means the user has no notification endpoint, so the message is dropped
        // rather than retried.
        if (notificationAddressString is null)
        {
            // Notification declined
            _logger.DebugFunctionEnd(nameof(Notify));
            return NotificationResult.Dropped;
        }

        // A malformed stored address throws UriFormatException here, outside the try, so it is not
        // reported as Failed.
        Uri notificationAddress = new Uri(notificationAddressString);
        try
        {
            using JsonContent httpContent = CreateHttpContent(notification.Message);
            using HttpResponseMessage response = await HttpClient.PostAsync(notificationAddress, httpContent);
            // Any non-2xx status throws HttpRequestException and is treated as Failed, which leads
            // to a retry.
            response.EnsureSuccessStatusCode();

            _logger.DebugFunctionEnd(nameof(Notify));
            return NotificationResult.Sent;
        }
        catch (HttpRequestException exception)
        {
            _logger.ErrorServerRejected(exception, notificationAddress.ToString());
        }
        catch (Exception exception)
        {
            _logger.ErrorServerGeneric(exception, notificationAddress.ToString());
        }

        // Every send error, including timeouts, ends as Failed.
        return NotificationResult.Failed;
    }

    /// <summary>
    ///     Create JSON content with a predefined ContentLength header (without chunking).
    /// </summary>
    /// <param name="message">The message data.</param>
    /// <returns>The JSON content.</returns>
    /// <remarks>Issue: https://github.com/dotnet/runtime/issues/44131#issuecomment-760574116</remarks>
    private static JsonContent CreateHttpContent(TMessage message)
    {
        // Sets an explicit ContentLength so the body is sent without chunked transfer encoding,
        // which some receivers reject.
        var httpContent = JsonContent.Create(message);
        httpContent.Headers.ContentLength = GetSerializedLength(message);

        return httpContent;
    }

    /// <summary>
    ///     Calculates the length of serialized JSON data.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <returns>The length of serialized JSON data.</returns>
    private static long GetSerializedLength(TMessage message)
    {
        // Serializes the message a second time only to measure its length; the same default
        // options must be used as JsonContent or the length will not match the body.
        byte[] serialized = JsonSerializer.SerializeToUtf8Bytes(message);
        return serialized.Length;
    }
}
