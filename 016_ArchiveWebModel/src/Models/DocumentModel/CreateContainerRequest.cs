/*
 * Shared base of the file, link and hash container-creation requests: it holds the fields they
 * share, binds Metadata from a form field through DictionaryBinder, and its Validate trims the two
 * names before checking that an information-system container has an archive end date.
 */
using System.ComponentModel.DataAnnotations;
using static Archive.Enums.DocumentEnums;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Archive.Web.Model.Models.DocumentModel;

/// <summary>
/// Файл: запрос на создание контейнера.
/// </summary>
public abstract class CreateContainerRequest : IValidatableObject
{
    /// <summary>
    /// Идентификатор хранилища.
    /// </summary>        
    [Required(AllowEmptyStrings = false, ErrorMessage = "Отсутствует идентификатор хранилища.")]
    [BindRequired]
    public int StorageId { get; set; }

    /// <summary>
    /// Тип архивного хранения.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessage = "Отсутствует тип архивного хранения.")]
    public ContainerSaveType SaveType { get; set; }

    /// <summary>
    /// Имя контейнера.
    /// </summary>
    [Required(AllowEmptyStrings = false, ErrorMessage = "Отсутствует имя контейнера.")]
    public string ContainerName { get; set; }
        
    /// <summary>
    /// Имя структуры.
    /// </summary>
    public string? StructureName { get; set; }

    /// <summary>
    /// Дата окончания архивного хранения.
    /// </summary>
    public DateTime ArchiveDate { get; set; }

    /// <summary>
    /// Метаданные.
    /// </summary>
    [ModelBinder(BinderType = typeof(DictionaryBinder<string, string>))]
    public Dictionary<string, string>? Metadata { get; set; }

    /// <inheritdoc/>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Validate is an iterator, so this trimming runs only once the caller starts enumerating
        // the results, and it overwrites the stored names themselves.
        Preprocess();
        if (SaveType == ContainerSaveType.InformationSystem)
        {
            // An unset ArchiveDate stays at default(DateTime), 0001-01-01, which is read as
            // missing; other save types skip this check.
            if (ArchiveDate == default)
            {
                yield return new ValidationResult("Отсутствует дата окончания архивного хранения.");
            }
        }
    }
    private void Preprocess()
    {
        ContainerName = ContainerName?.Trim();
        StructureName = StructureName?.Trim();
    }
}
