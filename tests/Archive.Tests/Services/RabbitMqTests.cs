using Archive.Services.MessageBroker;
using Archive.Services.MessageBroker.Common;
using Archive.Services.MessageBroker.Consumer;
using Archive.Services.RabbitMq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NortaVio.Archive.Base;
using RabbitMQ.Client;

namespace Archive.Tests.Services;

// Legacy publisher and consumer against the local broker (vhost "archive", see .ci/run).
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

    public void Dispose()
    {
        using var connection = new ConnectionFactory { HostName = "127.0.0.1", VirtualHost = "archive" }.CreateConnection();
        using var model = connection.CreateModel();
        model.QueueDelete(_name + ".queue");
        model.ExchangeDelete(_name + ".exchange");
    }
}
