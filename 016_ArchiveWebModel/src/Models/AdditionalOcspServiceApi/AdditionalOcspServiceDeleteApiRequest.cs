/*
 * Carries an optional issuer CN and an optional id, both as unparsed strings.
 */
namespace Archive.Web.Model.Models.AdditionalOcspServiceApi;

public class AdditionalOcspServiceDeleteApiRequest
{
    public string? IssuerCn { get; set; }
    public string? Id { get; set; }
}
