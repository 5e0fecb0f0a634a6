using Archive.Services.MessageBroker;
using Archive.Services.MessageBroker.Common;
using Archive.Services.MessageBroker.Consumer;
using Archive.Services.QueueWorker;
using Archive.Services.QueueWorker.Logging;
using Archive.Services.RabbitMq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NortaVio.Archive.Base;
using RabbitMQ.Client;

namespace Archive.Tests.Services;

// Legacy publisher, consumer and queue status against the local broker (vhost "archive", see .ci/run).
public class RabbitMqTests : IDisposable
{
    private readonly string _name = "test." + Guid.NewGuid().ToString("N");

    private sealed class TestMessage(string name, string text) : IQueueMessage
    {
        public string Text { get; } = text;
        public string GetQueue() => name + ".queue";
        public string GetExchange() => name + ".exchange";
    }

    private sealed class TestCallbacks(TaskCompletionSource<string> received) : ICallbackManager
    {
        public Result<Func<IConsumer, MessageInfo, CancellationToken, Task<Result<Unit, string>>>, string> Get(ConsumerType consumerType) =>
            Result.Ok<Func<IConsumer, MessageInfo, CancellationToken, Task<Result<Unit, string>>>, string>((_, message, _) =>
            {
                received.TrySetResult(message.GetContentString());
                return Task.FromResult(Result.Ok<Unit, string>(default));
            });
    }

    private ServiceProvider Build(TaskCompletionSource<string> received) =>
        new ServiceCollection()
            .AddLogging()
            .AddRabbitMqLegacy(Config())
            .AddRabbitMqConsumers(Config())
            .AddSingleton<ICallbackManager>(new TestCallbacks(received))
            .AddSingleton<IRabbitQueueStatusServiceLogger, RabbitQueueStatusServiceLogger>()
            .AddScoped<IQueueStatusService, RabbitQueueStatusService>()
            .BuildServiceProvider();

    private IConfiguration Config() => new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
    {
        ["RabbitMq:Hostname"] = "127.0.0.1",
        ["RabbitMq:Username"] = "guest",
        ["RabbitMq:Password"] = "guest",
        ["RabbitMq:ApiAddress"] = "http://127.0.0.1:15672/",
        ["RabbitMq:Consumers:0:Enabled"] = "true",
        ["RabbitMq:Consumers:0:Name"] = "test",
        ["RabbitMq:Consumers:0:Type"] = "Document",
        ["RabbitMq:Consumers:0:QueueName"] = _name + ".queue",
        ["RabbitMq:Consumers:0:ExchangeName"] = _name + ".exchange",
        ["RabbitMq:Consumers:0:Hostname"] = "127.0.0.1",
        ["RabbitMq:Consumers:0:VirtualHost"] = "archive",
    }).Build();

    [Fact]
    public async Task Consumer_declares_its_queue_and_receives_what_the_legacy_service_sends()
    {
        var received = new TaskCompletionSource<string>();
        using var provider = Build(received);

        var setup = provider.GetRequiredService<IConsumerManager>().Setup(CancellationToken.None);
        Assert.False(setup.IsErr, setup.IsErr ? setup.Error : null);
        provider.GetRequiredService<IQueueService>().Send(new TestMessage(_name, "hello"));

        Assert.Equal("{\"Text\":\"hello\"}", await received.Task.WaitAsync(TimeSpan.FromSeconds(20)));
    }

    [Fact]
    public async Task Queue_status_reads_queue_sizes_from_the_management_api()
    {
        using var provider = Build(new TaskCompletionSource<string>());
        var queue = provider.GetRequiredService<IQueueService>();
        queue.Send(new TestMessage(_name, "one"));
        queue.Send(new TestMessage(_name, "two"));

        using var scope = provider.CreateScope();
        var status = scope.ServiceProvider.GetRequiredService<IQueueStatusService>();
        var messages = 0;
        // The management API refreshes its counters every few seconds.
        for (var i = 0; i < 40 && messages != 2; i++, await Task.Delay(500))
        {
            messages = (await status.GetQueueStatuses()).SingleOrDefault(x => x.Name == _name + ".queue")?.Messages ?? 0;
        }

        Assert.Equal(2, messages);
    }

    public void Dispose()
    {
        using var connection = new ConnectionFactory { HostName = "127.0.0.1", VirtualHost = "archive" }.CreateConnection();
        using var model = connection.CreateModel();
        model.QueueDelete(_name + ".queue");
        model.ExchangeDelete(_name + ".exchange");
    }
}
