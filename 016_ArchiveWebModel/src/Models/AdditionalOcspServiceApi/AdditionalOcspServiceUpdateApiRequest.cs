/*
 * Request body for updating an additional OCSP service, with explicit JSON names. The id is a raw
 * string that is left for validation to parse.
 */
using Archive.BE.Auth;
using System.Text.Json.Serialization;

namespace Archive.Web.Model.Models.AdditionalOcspServiceApi;

public class AdditionalOcspServiceUpdateApiRequest
{
    /// <summary>
    /// JsonIgnore keeps the acting user out of the body, so code must set it before validation.
    /// </summary>
    [JsonIgnore]
    public ArchivePrincipal CurrentUser { get; set; }
    
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("issuerCn")]
    public string IssuerCn { get; set; }

    [JsonPropertyName("ocspUrl")]
    public string? OcspUrl { get; set; }

    [JsonPropertyName("tspUrl")]
    public string? TspUrl { get; set; }
    
    [JsonPropertyName("priority")]
    public int? Priority { get; set; }
}
