using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Archive.Web.Model.Models.DocumentModel;

/// <summary>
/// Файл: запрос на поиск контейнера.
/// </summary>
public class SearchContainerFileRequest
{
    /// <summary>
    /// Документ.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessage = "Отсутствует хэш документа.")]
    [JsonIgnore]
    [DataType(DataType.Upload)]
    public IFormFile? Content { get; set; }
}
