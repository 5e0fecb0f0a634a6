using Archive.BE.File;

namespace Archive.Web.Model.Models.DocumentModel;
/// <summary>
/// Результат поиска документа.
/// </summary>
public class SearchContainerResponse
{
    /// <summary>
    /// Список найденных документов.
    /// </summary>
    public IEnumerable<ContainerQuickLook> Documents { get; set; }

    /// <summary>
    /// Общее количество записей (если запрос полный).
    /// </summary>
    public long? TotalRecords { get; set; }
}
