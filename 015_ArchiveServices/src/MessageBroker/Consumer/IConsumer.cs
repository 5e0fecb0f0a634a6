using System;
using System.Threading.Tasks;
using System.Threading;
using Archive.Services.MessageBroker.Common;
using NortaVio.Archive.Base;


namespace Archive.Services.MessageBroker.Consumer;

/// <summary>
/// A queue consumer that can also publish back to queues; every failure comes back as an error
/// string rather than an exception.
/// </summary>
public interface IConsumer
{
    /// Возвращает ошибку со сведениями о неудавшейся публикации сообщения.
    public Result<Unit, string> Publish(IQueueMessage message);

    /// Возвращает ошибку со сведениями о неудавшейся публикации сообщения.
    public Result<Unit, string> PublishDelayed(IQueueMessage message);

    /// Устанавливает функцию обработки сообщений. По окончанию работы возвращает сведения о сбоях при работе.
    public Result<Unit, string> SetCallback(Func<IConsumer, MessageInfo, CancellationToken, Task<Result<Unit, string>>> callback, CancellationToken cancellationToken);

    /// Сбрасывает информацию о ранее имевшейся обработке очереди, делегата функции обработки сообщений и
    /// вспомогательные структуры данных до состояния, полученного после создания объекта consumer.
    public Result<Unit, string> Reset();

    /// <summary>
    /// Returns the delay used for delayed publishing; the unit is not fixed by this interface.
    /// </summary>
    public long GetDelay();
}
