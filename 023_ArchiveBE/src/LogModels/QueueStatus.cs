/*
 * The name and size of a message queue. The ordered variant adds an integer key to sort by.
 */
namespace Archive.BE.LogModels;

public class QueueStatus : ICloneable {
    public QueueStatus(string queueName, int queueSize) {
        QueueName = queueName;
        QueueSize = queueSize;
    }

    public string  QueueName { get; set; }
    public int     QueueSize { get; set; }

    /// <summary>
    /// Clone builds a new QueueStatus from the current name and size.
    /// </summary>
    public object Clone() => new QueueStatus(QueueName, QueueSize);
}

public class QueueStatusOrdered : QueueStatus {
    public QueueStatusOrdered(string queueName, int queueSize, int sortingKey) : base(queueName, queueSize) {
        SortingKey = sortingKey;
    }

    public int SortingKey       { get; set; }
}
