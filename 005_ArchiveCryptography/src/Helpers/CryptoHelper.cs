/*
 * Reads what the archive needs from a CMS signature: the signed document's hash (the messageDigest
 * signed attribute of each signer), and whether a native certificate matches a signer's CERT_ID.
 */
using System.Runtime.InteropServices;
using Archive.Cryptography.Models;
using NortaVio.Archive.Base;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;

namespace Archive.Cryptography.Helpers;

public static class CryptoHelper
{
    public enum HashExtractionError
    {
        NotFound,
        NotCades,
        NotRightFormat
    }

    /// <summary>
    /// One result per signer, in signer order. The whole call fails when the bytes are not a CMS
    /// signature (NotRightFormat) or it has no signers (NotCades); a signer without signed attributes
    /// is NotCades, one without messageDigest NotFound.
    /// </summary>
    public static Result<List<Result<HashString, HashExtractionError>>, HashExtractionError> GetSignedDocumentHash(byte[] signature)
    {
        ICollection<SignerInformation> signers;
        try
        {
            signers = new CmsSignedData(signature).GetSignerInfos().GetSigners();
        }
        catch (Exception)
        {
            return Result.Err<List<Result<HashString, HashExtractionError>>, HashExtractionError>(HashExtractionError.NotRightFormat);
        }

        if (signers.Count == 0)
        {
            return Result.Err<List<Result<HashString, HashExtractionError>>, HashExtractionError>(HashExtractionError.NotCades);
        }

        var hashes = new List<Result<HashString, HashExtractionError>>();
        foreach (var signer in signers)
        {
            var messageDigest = signer.SignedAttributes?[CmsAttributes.MessageDigest];
            if (messageDigest == null)
            {
                hashes.Add(Result.Err<HashString, HashExtractionError>(signer.SignedAttributes == null ? HashExtractionError.NotCades : HashExtractionError.NotFound));
                continue;
            }

            var hash = HashString.Create(Asn1OctetString.GetInstance(messageDigest.AttrValues[0]).GetOctets());
            hashes.Add(hash.IsErr ? Result.Err<HashString, HashExtractionError>(HashExtractionError.NotRightFormat) : Result.Ok<HashString, HashExtractionError>(hash.Value));
        }

        return Result.Ok<List<Result<HashString, HashExtractionError>>, HashExtractionError>(hashes);
    }

    /// <summary>
    /// True when the certificate is the one certId names: by issuer and serial number, or by its
    /// subject key identifier. A SHA-1 hash id cannot be checked from CERT_INFO and gives false.
    /// </summary>
    public static bool CompareCertificates(CERT_INFO certInfo, CERT_ID certId)
    {
        switch ((NativeConstants.CertId)certId.dwIdChoice)
        {
            case NativeConstants.CertId.CERT_ID_ISSUER_SERIAL_NUMBER:
                return BlobEquals(certInfo.Issuer, certId.Value.IssuerSerialNumber.Issuer)
                    && BlobEquals(certInfo.SerialNumber, certId.Value.IssuerSerialNumber.SerialNumber);
            case NativeConstants.CertId.CERT_ID_KEY_IDENTIFIER:
                for (var i = 0; i < certInfo.cExtension; i++)
                {
                    var extension = Marshal.PtrToStructure<CertExtension>(certInfo.rgExtension + i * Marshal.SizeOf<CertExtension>());
                    if (Marshal.PtrToStringAnsi(extension.pszObjId) == NativeConstants.szOID_SUBJECT_KEY_IDENTIFIER)
                    {
                        var keyId = Asn1OctetString.GetInstance(new CryptoApiBlob(extension.Value).pbData).GetOctets();
                        return keyId.SequenceEqual(new CryptoApiBlob(certId.Value.KeyId).pbData);
                    }
                }
                return false;
            default:
                return false;
        }
    }

    private static bool BlobEquals(CRYPTOAPI_BLOB left, CRYPTOAPI_BLOB right) =>
        new CryptoApiBlob(left).pbData.SequenceEqual(new CryptoApiBlob(right).pbData);

    /// <summary>
    /// Native CERT_EXTENSION as it lies in memory (CERT_EXTENSION's managed blob can't be read from a pointer).
    /// </summary>
    private struct CertExtension
    {
        public nint pszObjId;
        public int fCritical;
        public CRYPTOAPI_BLOB Value;
    }
}
