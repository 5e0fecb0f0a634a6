/*
 * Kinds of message consumers, numbered from 1 so the default value matches none of them.
 */
namespace Archive.Services.MessageBroker.Consumer;

public enum ConsumerType
{
    Notification = 1,
    Document = 2,
    Signature = 3,
    ReportCalculator = 4
}
