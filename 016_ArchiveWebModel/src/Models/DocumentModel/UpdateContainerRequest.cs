/*
 * Validates a container update: an information-system save type needs an end date, and any end
 * date or signature update date that is given must be later than the local current time; up to
 * three errors can be returned.
 */
using static Archive.Enums.DocumentEnums;
using System.ComponentModel.DataAnnotations;

namespace Archive.Web.Model.Models.DocumentModel;

/// <summary>
/// Запрос на обновление документа.
/// </summary>
public class UpdateContainerRequest : IValidatableObject
{
    /// <summary>
    /// Название документа.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Название структуры.
    /// </summary>
    public string? StructureName { get; set; }

    /// <summary>
    /// Дата обновления подписи.
    /// </summary>
    public DateTime SignatureUpdateDate { get; set; }

    /// <summary>
    /// Тип архивного хранения.
    /// </summary>
    public ContainerSaveType SaveType { get; set; }

    /// <summary>
    /// Дата окончания архивного хранения контейнера.
    /// </summary>
    public DateTime? ArchiveUntilDate { get; set; }

    /// <summary>
    /// Метаданные.
    /// </summary>
    public Dictionary<string, string>? Metadata { get; set; }

    /// <inheritdoc/>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Taken together, the two nested checks mean only ContainerSaveType.InformationSystem
        // requires ArchiveUntilDate; InformationStorage and every other type pass.
        if (SaveType != ContainerSaveType.InformationStorage)
        {
            if (SaveType == ContainerSaveType.InformationSystem)
            {
                if (ArchiveUntilDate == null)
                {
                    yield return new ValidationResult("Отсутствует дата окончания архивного хранения.");
                }
            }
        }
        // Compared with local DateTime.Now at validation time, so a date even one second in the
        // past fails.
        if (ArchiveUntilDate != null && ArchiveUntilDate < DateTime.Now)
        {
            yield return new ValidationResult("Указана дата раньше текущего момента или она некорректна по другой причине.");
        }
        // default(DateTime) means the signature date was not sent and is not checked; both date
        // checks yield the same message.
        if (SignatureUpdateDate != default(DateTime) && SignatureUpdateDate < DateTime.Now)
        {
            yield return new ValidationResult("Указана дата раньше текущего момента или она некорректна по другой причине.");
        }
           
    }
}
