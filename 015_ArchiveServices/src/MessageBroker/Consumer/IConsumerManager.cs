/*
 * Sets up consumers under a cancellation token and resets them, reporting any failure as an error
 * string.
 */
using System.Threading;
using NortaVio.Archive.Base;

namespace Archive.Services.MessageBroker.Consumer;

public interface IConsumerManager
{
    
    public Result<Unit, string> Setup(CancellationToken cancellationToken);
    public Result<Unit, string> Reset();
}
