using Archive.BE.Users;
using Archive.Helpers;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// User-update API request model.
/// </summary>
public class UserUpdateApiRequest : IValidatableObject
{
    /// <summary>
    /// Name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Notification address.
    /// </summary>
    public string? NotificationAddress { get; set; }

    /// <summary>
    /// Storage claims.
    /// </summary>
    public List<StorageClaimsApiRequest>? StorageClaims { get; set; }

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
        // Every field is optional on update; an empty address is not validated.
        if (!string.IsNullOrEmpty(NotificationAddress) && !NotificationAddress.ValidateUrl())
        {
            yield return new ValidationResult("Некорректный идентификатор ресурса.");
        }

        // An absent Thumbprint is allowed, but one that is sent must have non-whitespace content.
        if (Thumbprint != null && string.IsNullOrWhiteSpace(Thumbprint))
        {
            yield return new ValidationResult("Некорректный формат отпечатка.");
        }
    }

    /// <summary>
    /// Get certificate info choice.
    /// </summary>
    /// <returns></returns>
    public UserCertificateInfoChoice GetCertificateInfoChoice()
    {
        // The precedence matches the create request, so an update carrying both fields uses the
        // certificate.
        if (Certificate != null)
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
