using Archive.Configuration.Options;
using NortaVio.Archive.Base;

namespace Archive.Services.MessageBroker.Consumer;

/// <summary>
/// Represents RabbitMQ connection options.
/// </summary>
public class RabbitMqConnectionCollectionOptions :
    ValueObject,
    IOptionsWithName,
    IOptionsWithSection,
    IValidatableOptions
{
    /// <summary>
    /// Configuration section name.
    /// </summary>
    public static string SectionName => "RabbitMq";

    /// <summary>
    /// Configuration options instance name.
    /// </summary>
    public static string Name => "RabbitMq";

    /// <summary>
    /// Connection configurations for a consumers.
    /// </summary>
    public List<RabbitMqConsumerOptions> Consumers { get; set; } = null!;

    /// <inheritdoc/>
    protected override IEnumerable<object> GetEqualityComponents()
    {
        // Null and empty lists compare differently, and consumers are compared in list order.
        bool hasConsumers = Consumers != null;

        yield return hasConsumers;

        if (hasConsumers)
        {
            foreach (var consumer in Consumers!)
            {
                yield return consumer;
            }
        }
    }

    /// <inheritdoc/>
    public Result<Unit, string> Validate()
    {
        foreach (var consumer in Consumers)
        {
            var result = consumer.Validate();
            if (result.IsErr)
            {
                return result;
            }
        }

        return Result.Ok<Unit, string>(default);
    }
}
