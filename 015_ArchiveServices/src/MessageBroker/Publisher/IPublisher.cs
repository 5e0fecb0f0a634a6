using Archive.Services.MessageBroker.Common;
using System;

namespace Archive.Services.MessageBroker.Publisher;

/// <summary>
/// Publishing failures are reported through the returned value rather than thrown.
/// </summary>
public interface IPublisher
{
    // null, если публикация успешна, Exception - информация о внутренней ошибке публикации
    public Exception Publish(IQueueMessage message);
}
