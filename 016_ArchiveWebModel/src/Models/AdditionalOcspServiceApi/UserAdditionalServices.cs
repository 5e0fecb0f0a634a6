using System.Text.Json.Serialization;

namespace Archive.Web.Model.Models.AdditionalOcspServiceApi;

/// <summary>
/// API-ответ на запрос получения дополнительных OCSP-сервисов пользователя.
/// </summary>
public class UserAdditionalServices
{
    /// <summary>
    /// Идентификатор пользователя.
    /// </summary>
    [JsonPropertyName("userId")]
    public required int? UserId { get; set; }

    /// <summary>
    /// Дополнительные OCSP-сервисы.
    /// </summary>
    [JsonPropertyName("issuers")]
    public required List<IssuerAdditionalServices> Issuers { get; set; }
}
