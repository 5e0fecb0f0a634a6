/*
 * Holds one OCSP and TSP address pair that the enhancer tries for a single signer before falling
 * back to the configured default TSP.
 */
namespace Archive.Cryptography.SignatureEnhance
{
    public class AdditionalServices
    {
        public required string OcspUrl { get; set; }

        public required string TspUrl { get; set; }
    }
}
