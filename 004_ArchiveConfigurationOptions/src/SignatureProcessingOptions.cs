/*
 * Carries one OCSP policy flag under the SignatureProcessing section name.
 */
using System.Text.Json.Serialization;

namespace Archive.Configuration.Options
{
    public class SignatureProcessingOptions
    {
        public const string SectionName = "SignatureProcessing";

        public bool CadesUseOcspAuthorizedPolicy { get; set; }
    }
}
