using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Archive.Web.Model.Models.DocumentModel;

/// <summary>
/// Хэш-сумма: запрос на создание контейнера.
/// </summary>
public class CreateDocumentFromHashRequest : CreateContainerRequest
{
    /// <summary>
    /// Хэш-сумма документа.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessage = "Отсутствует хэш-сумма документа.")]
    public string DocumentHash { get; set; }

    /// <summary>
    /// Подпись.
    /// </summary>
    [JsonIgnore]
    [DataType(DataType.Upload)]
    public IFormFile[]? Signs { get; set; }
}
