namespace Archive.Web.Model.Models.DocumentModel;

/// <summary>
/// Запрос на поиск документов.
/// </summary>
public class SearchContainerRequest 
{
    /// <summary>
    /// Фильтры поиска.
    /// </summary>
    public FiltersRequest Filters { get; set; }

    /// <summary>
    /// Количество результатов на странице.
    /// </summary>
    public int PageSize { get; set; }

    /// <summary>
    /// Страница.
    /// </summary>
    public int Page { get; set; }
}
