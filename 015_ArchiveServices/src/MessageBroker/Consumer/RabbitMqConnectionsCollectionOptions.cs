/*
 * Binds the "RabbitMq" configuration section to a list of consumer settings. Its equality
 * components are a null flag followed by each consumer in list order.
 */
using System.Collections.Generic;
using Archive.Configuration.Options;
using NortaVio.Archive.Base;

namespace Archive.Services.MessageBroker.Consumer;

public partial class RabbitMqConnectionsCollectionOptions
    : ValueObject, IOptionsWithName, IOptionsWithSection, IValidatableOptions
{
    public static string SectionName => "RabbitMq";
    public static string Name => "RabbitMq";

    public List<RabbitMqConsumerOptions> Consumers { get; set; } = null!;

    protected override IEnumerable<object> GetEqualityComponents()
    {
        // The flag comes first, so a null list yields [false] and an empty list yields [true], and
        // the two never match.
        var hasConsumers = Consumers is not null;
        yield return hasConsumers;
        if (hasConsumers)
        {
            foreach (var item in Consumers)
            {
                yield return item;
            }
        }
    }

    /// <inheritdoc/>
    public Result<Unit, string> Validate() =>
        new RabbitMqConnectionCollectionOptions { Consumers = Consumers }.Validate();
}
