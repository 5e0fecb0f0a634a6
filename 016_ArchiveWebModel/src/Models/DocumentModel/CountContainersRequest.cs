namespace Archive.Web.Model.Models.DocumentModel;

/// <summary>
/// Запрос на подсчёт документов.
/// </summary>
public class CountContainersRequest
{
    /// <summary>
    /// Фильтры поиска.
    /// </summary>
    public FiltersRequest Filters { get; set; }
}
