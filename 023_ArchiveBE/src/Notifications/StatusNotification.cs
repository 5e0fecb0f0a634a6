using Archive.Enums;
using System.Text.Json.Serialization;
using static Archive.Enums.DocumentEnums;

namespace Archive.BE.Notifications;

public class StatusNotification {
    /// <summary>
    /// Identifier of the container, status of which was changed.
    /// </summary>
    public Guid                   ContainerId { get; }
    /// <summary>
    /// New status of the container.
    /// </summary>
    public ContainerStatus        NewStatus   { get; }

    /// <summary>
    /// Required for deserialization because the properties have no setters.
    /// </summary>
    [JsonConstructor]
    public StatusNotification(Guid containerId, ContainerStatus newStatus) {
        ContainerId = containerId;
        NewStatus   = newStatus;
    }
}
