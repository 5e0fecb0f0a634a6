/*
 * Local signature check with BouncyCastle: each signer's signature (GOST R 34.10-2012, RSA, ECDSA)
 * is verified against the document with the signer's certificate carried in the signature.
 */
using System.Security.Cryptography;
using Archive.Cryptography.Models;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;

namespace Archive.Cryptography.AsnHelper;

public class SignatureParser : ISignatureParser
{
    public SignatureCheckResult CheckSignatureMaths(byte[] signature, byte[] document)
    {
        CmsSignedData signedData;
        try
        {
            signedData = new CmsSignedData(new CmsProcessableByteArray(document), signature);
        }
        catch (CmsException exception)
        {
            throw new CryptographicException(exception.Message, exception);
        }

        var result = new SignatureCheckResult();
        var certificates = signedData.GetCertificates();
        var signerId = 0u;
        foreach (var signer in signedData.GetSignerInfos().GetSigners())
        {
            var certificate = certificates.EnumerateMatches(signer.SignerID).FirstOrDefault();
            try
            {
                if (certificate == null)
                    result.AddResult(signerId, false, errorMessage: "Signer certificate not found in the signature.");
                else
                    result.AddResult(signerId, signer.Verify(certificate), errorMessage: "Signature does not match the document.");
            }
            catch (Exception exception) when (exception is CmsException or SecurityUtilityException or InvalidOperationException)
            {
                result.AddResult(signerId, false, errorMessage: exception.Message);
            }
            signerId++;
        }

        return result;
    }
}
