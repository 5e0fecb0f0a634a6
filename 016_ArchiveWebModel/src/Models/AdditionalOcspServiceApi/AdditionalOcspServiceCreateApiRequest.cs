/*
 * Request body for creating an additional OCSP service. JsonPropertyName fixes the wire names, so
 * renaming a property does not change the JSON contract. The issuer is named either by its CN or
 * by a base64 signer certificate.
 */
using System.Text.Json.Serialization;

namespace Archive.Web.Model.Models.AdditionalOcspServiceApi;

public class AdditionalOcspServiceCreateApiRequest
{
    [JsonPropertyName("issuerCn")]
    public string? IssuerCn { get; set; }

    [JsonPropertyName("signerCertificateBase64")]
    public string? SignerCertificateBase64 { get; set; }

    [JsonPropertyName("ocspUrl")]
    public string OcspUrl { get; set; }

    [JsonPropertyName("tspUrl")]
    public string? TspUrl { get; set; }
    
    [JsonPropertyName("priority")]
    public int? Priority { get; set; }
    
    [JsonPropertyName("userId")]
    public int? UserId { get; set; }
    
    /// <summary>
    /// JsonIgnore keeps this list out of the JSON body, so only code can fill it.
    /// </summary>
    [JsonIgnore]
    public List<int> Manageable { get; set; }
    
    /// <summary>
    /// IssuerCn wins when both are given; a whitespace-only value counts as missing. For example,
    /// IssuerCn "  " with a certificate present gives SignerCertificate, and neither value gives
    /// None.
    /// </summary>
    public IssuerInformationContainerChoice GetIssuerInformationContainer()
    {
        if (!string.IsNullOrWhiteSpace(IssuerCn))
        {
            return IssuerInformationContainerChoice.String;
        }

        if (!string.IsNullOrWhiteSpace(SignerCertificateBase64))
        {
            return IssuerInformationContainerChoice.SignerCertificate;
        }

        return IssuerInformationContainerChoice.None;
    }

    public enum IssuerInformationContainerChoice
    {
        None,
        String,
        SignerCertificate
    }
}
