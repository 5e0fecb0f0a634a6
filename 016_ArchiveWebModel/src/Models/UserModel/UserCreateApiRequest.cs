using Archive.BE.Users;
using Archive.Helpers;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// User-create API request model.
/// </summary>
public class UserCreateApiRequest : IValidatableObject
{
    /// <summary>
    /// Storage claims.
    /// </summary>
    public List<StorageClaimsApiRequest>? StorageClaims { get; set; }

    /// <summary>
    /// Name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Notification address.
    /// </summary>
    public string? NotificationAddress { get; set; }

    /// <summary>
    /// Thumbprint.
    /// </summary>
    public string? Thumbprint { get; set; }

    /// <summary>
    /// Certificate.
    /// </summary>
    public string? Certificate { get; set; }

    /// <summary>
    /// Certificate raw.
    /// </summary>
    [JsonIgnore]
    public byte[]? CertificateRaw { get; set; }

    /// <inheritdoc/>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Validation runs every check and yields each failure, so one request can report several
        // errors.
        if (string.IsNullOrWhiteSpace(Name))
        {
            yield return new ValidationResult("Отсутствует имя информационной системы.");
        }

        // The address is optional; only a non-empty value is checked as a URL.
        if (!string.IsNullOrEmpty(NotificationAddress) && !NotificationAddress.ValidateUrl())
        {
            yield return new ValidationResult("Некорректный идентификатор ресурса.");
        }

        // At least one credential is required. Whitespace counts as absent here, and
        // GetCertificateInfoChoice likewise treats a whitespace Certificate as absent.
        if (string.IsNullOrWhiteSpace(Certificate) && string.IsNullOrWhiteSpace(Thumbprint))
        {
            yield return new ValidationResult("Отсутствуют аутентификационные данные информационной системы.");
        }
    }

    /// <summary>
    /// Get certificate info choice.
    /// </summary>
    /// <returns></returns>
    public UserCertificateInfoChoice GetCertificateInfoChoice()
    {
        // Same precedence as the other requests: Certificate first, then Thumbprint, then None.
        if (!string.IsNullOrWhiteSpace(Certificate))
        {
            return UserCertificateInfoChoice.Certificate;
        }

        if (Thumbprint != null)
        {
            return UserCertificateInfoChoice.Thumbprint;
        }

        return UserCertificateInfoChoice.None;
    }
}
