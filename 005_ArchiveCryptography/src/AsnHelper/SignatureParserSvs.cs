/*
 * Signature check through the signature verification service (SVS) at svsAddress, over its WCF
 * client; each signer's verdict becomes one result.
 */
using Archive.Cryptography.Models;
using ServiceReference1;

namespace Archive.Cryptography.AsnHelper;

public class SignatureParserSvs(string svsAddress) : ISignatureParser
{
    public SignatureCheckResult CheckSignatureMaths(byte[] signature, byte[] document)
    {
        var endpoint = svsAddress.StartsWith("https:", StringComparison.OrdinalIgnoreCase)
            ? VerificationServiceClient.EndpointConfiguration.BasicHttpBinding_IVerificationService1
            : VerificationServiceClient.EndpointConfiguration.BasicHttpBinding_IVerificationService;
        using var client = new VerificationServiceClient(endpoint, svsAddress);
        var verifications = client.VerifyDetachedSignatureAllAsync(default(SignatureType), document, signature, new()).GetAwaiter().GetResult();

        var result = new SignatureCheckResult();
        for (var i = 0; i < verifications.Count; i++)
        {
            result.AddResult((uint)i, verifications[i].Result, errorMessage: verifications[i].Message ?? "");
        }

        return result;
    }
}
