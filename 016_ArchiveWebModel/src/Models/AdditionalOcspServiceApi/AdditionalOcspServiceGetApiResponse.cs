using Archive.BE.Signature;
using System.Text.Json.Serialization;
using NortaVio.Archive.Base;

namespace Archive.Web.Model.Models.AdditionalOcspServiceApi;

/// <summary>
/// API-ответ на запрос получения дополнительного OCSP-сервиса.
/// </summary>
public class AdditionalOcspServiceGetApiResponse
{
    /// <summary>
    /// Идентификатор.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; }

    /// <summary>
    /// OCSP URL.
    /// </summary>
    [JsonPropertyName("ocspUrl")]
    public string OcspUrl { get; }

    /// <summary>
    /// TSP URL.
    /// </summary>
    [JsonPropertyName("tspUrl")]
    public string? TspUrl { get; }

    /// <summary>
    /// Дата модификации.
    /// </summary>
    [JsonPropertyName("modified")]
    public long Modified { get; }

    /// <summary>
    /// Приоритет.
    /// </summary>
    [JsonPropertyName("priority")]
    public int Priority { get; }

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="additionalOcspService"></param>
    public AdditionalOcspServiceGetApiResponse(AdditionalService additionalOcspService)
    {
        Id = additionalOcspService.Id.ToString();
        // Sent as whole Unix seconds, so sub-second precision is lost.
        Modified = additionalOcspService.Modified.ToUnixTimeSeconds();
        OcspUrl = additionalOcspService.OcspUrl.ToString();
        Priority = additionalOcspService.Priority;
        // An empty TspUrl maps to null.
        TspUrl = additionalOcspService.TspUrl.ToNullable(x => x.ToString());
    }
}
