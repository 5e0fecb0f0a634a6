using System.Text.Json.Serialization;

namespace Archive.Web.Model.Models.AdditionalOcspServiceApi;

/// <summary>
/// Дополнительные OCSP-сервисы издателя.
/// </summary>
public class IssuerAdditionalServices
{
    /// <summary>
    /// CN издателя.
    /// </summary>
    [JsonPropertyName("issuerCn")]
    public required string IssuerCn { get; set; }

    /// <summary>
    /// Дополнительные OCSP-сервисы.
    /// </summary>
    [JsonPropertyName("services")]
    public required List<AdditionalOcspServiceGetApiResponse> Services { get; set; }
}
