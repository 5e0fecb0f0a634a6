using Archive.Services.MessageBroker.Common;
using System.Threading.Tasks;


namespace Archive.Services.RabbitMq;

public interface IQueueService
{
    /// <summary>
    /// Sends a message without delay.
    /// </summary>
    Task SendAsync(IQueueMessage message);

    void Send(IQueueMessage message);
    /// <summary>
    /// Synchronous counterpart of SendDelayedAsync; delayMs is in milliseconds.
    /// </summary>
    void SendDelayed(IQueueMessage message, long delayMs);

    /// <summary>
    /// Отправляет сообщение с задержкой. Задержка реализована через нативные средства RabbitMQ. 
    /// Для работы необходимо иметь включенный в RabbitMQ плагин rabbitmq_delayed_message_exchange - https://blog.rabbitmq.com/posts/2015/04/scheduling-messages-with-rabbitmq/
    /// </summary>
    /// <param name="message">Отправляемое сообщение</param>
    /// <param name="delayMs">Задержка в миллисекундах</param>

    Task SendDelayedAsync(IQueueMessage message, long delayMs);
}
