using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Archive.Web.Model.Models.DocumentModel;

/// <summary>
/// Файл: запрос на создание контейнера.
/// </summary>
public class CreateContainerFileRequest : CreateContainerRequest
{           
    /// <summary>
    /// Признак необходимости использовать ЦМАХД.
    /// </summary>
    public bool UseArchiveCa { get; set; }

    /// <summary>
    /// Имя плагина ЦМАХД.
    /// </summary>
    public string? ArchiveCaPluginName { get; set; }

    /// <summary>
    /// Документ.
    /// </summary>
    [Required(ErrorMessage = "Отсутствует документ.")]
    [JsonIgnore]
    [DataType(DataType.Upload)]
    public IFormFile? Content { get; set; }

    /// <summary>
    /// Подпись.
    /// </summary>
    [JsonIgnore]
    [DataType(DataType.Upload)]
    public IFormFile[]? Signs { get; set; }
}
