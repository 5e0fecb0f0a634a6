using System.ComponentModel.DataAnnotations;

namespace Archive.Web.Model.Models.DocumentModel;

/// <summary>
/// LINK: запрос на создание контейнера.
/// </summary>
public class CreateContainerLinkRequest : CreateContainerRequest
{
    /// <summary>
    /// Признак необходимости использовать ЦМАХД.
    /// </summary>
    public bool UseArchiveCa { get; set; }

    /// <summary>
    /// Ссылка на файл с документом.
    /// </summary>
    [Required(ErrorMessage = "DocumentNoLink")]
    [DataType(DataType.Upload)]
    public string DocumentLink { get; set; }

    /// <summary>
    /// Ссылки на файлы с подписями.
    /// </summary>
    [DataType(DataType.Upload)]
    public string[]? DocumentSignLinks { get; set; }
}
