using Archive.Enums;
using static Archive.Enums.DocumentEnums;

namespace Archive.BE.File;

public class ContainerQuickLook {
    /// <summary>
    ///     Идентификатор контейнера.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    ///     Наименование контейнера.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    ///     Статус контейнера.
    /// </summary>
    public ContainerStatus Status { get; set; }

    /// <summary>
    /// Archive flag for the container.
    /// </summary>
    public bool IsArchived { get; set; }
}
