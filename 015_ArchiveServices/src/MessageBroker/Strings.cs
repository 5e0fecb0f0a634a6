/*
 * Builds the error text for a RabbitMQ setting that is empty or malformed.
 */
namespace Archive.Services.MessageBroker;

public static class Strings
{
    public static string InvalidArgument(string argumentName)
    {
        return $"Unable to create RabbitMQ connection. RabbitMQ {argumentName} is empty or has invalid format.";
    }
}
