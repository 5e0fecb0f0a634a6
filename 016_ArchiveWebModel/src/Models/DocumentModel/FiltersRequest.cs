using static Archive.Enums.DocumentEnums;

namespace Archive.Web.Model.Models.DocumentModel;
/// <summary>
/// Фильтрация документов.
/// </summary>
public class FiltersRequest
{
    /// <summary>
    /// Идентификаторы хранилищ.
    /// </summary>
    public List<int> StorageIds { get; set; }

    /// <summary>
    /// Имя документа.
    /// </summary>
    public string? Name { get; set; }
    
    /// <summary>
    /// Идентификатор ассоциированной информационной системы.
    /// </summary>
    public int? SourceSystemId { get; set; }

    /// <summary>
    /// Статус.
    /// </summary>
    public ContainerStatus? Status { get; set; }

    /// <summary>
    /// Архивный ли документ.
    /// </summary>
    public bool? IsArchived { get; set; }
}
