/*
 * Looks up the message-handling callback for a consumer type, returning either that callback or an
 * error string.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using NortaVio.Archive.Base;

namespace Archive.Services.MessageBroker.Consumer;

public interface ICallbackManager
{
    // Если возвращается ошибка - необходимо прервать выполнение
    public Result<Func<IConsumer, MessageInfo, CancellationToken, Task<Result<Unit, string>>>, string> Get(ConsumerType consumerType);
}
