using System.ComponentModel.DataAnnotations;

namespace Archive.Web.Model.Models.UserModel;
/// <summary>
/// Storage-create  API request model.
/// </summary>
public class StorageCreateApiRequest : IValidatableObject
{
    /// <summary>
    /// Имя хранилища.
    /// </summary>
    public string? Name { get; set; }
    /// <inheritdoc/>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Whitespace-only names are rejected too, not only null or empty.
        if (string.IsNullOrWhiteSpace(Name))
        {
            yield return new ValidationResult("Отсутствует имя хранилища.");
        }
    }
}
