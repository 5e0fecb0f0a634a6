/*
 * CMS signature helpers on raw bytes: the CAdES level a signature reaches, and splitting an attached
 * signature into its document and the same signature without it.
 */
using Archive.Cryptography.Models;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using PkcsObjectIdentifiers = Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers;
using Org.BouncyCastle.Cms;

namespace Archive.Cryptography.AsnHelper;

public static class SignatureExtensions
{
    private static readonly DerObjectIdentifier[] s_archiveTimestamps =
        [new(NativeConstants.sz_id_aa_ets_archiveTimestamp), new("1.2.840.113549.1.9.16.2.48"), new("0.4.0.1733.2.4")];

    /// <summary>
    /// The lowest CAdES level over the signers (NativeConstants.CADES_BES, _T, _X_LONG_TYPE_1, _A);
    /// 0 when the bytes are not a CMS signature or a signer lacks the signing-certificate attribute.
    /// </summary>
    public static uint GetCadesType(this byte[] signature)
    {
        ICollection<SignerInformation> signers;
        try
        {
            signers = new CmsSignedData(signature).GetSignerInfos().GetSigners();
        }
        catch (Exception)
        {
            return 0u;
        }

        return signers.Count == 0 ? 0u : signers.Min(GetCadesType);
    }

    private static uint GetCadesType(SignerInformation signer)
    {
        var signed = signer.SignedAttributes;
        if (signed?[PkcsObjectIdentifiers.IdAASigningCertificateV2] == null && signed?[PkcsObjectIdentifiers.IdAASigningCertificate] == null)
            return 0u;

        var unsigned = signer.UnsignedAttributes;
        if (unsigned == null)
            return NativeConstants.CADES_BES;
        if (s_archiveTimestamps.Any(oid => unsigned[oid] != null))
            return NativeConstants.CADES_A;
        if (unsigned[new DerObjectIdentifier(NativeConstants.sz_id_aa_ets_escTimeStamp)] != null
            && unsigned[new DerObjectIdentifier(NativeConstants.sz_id_aa_ets_certValues)] != null
            && unsigned[new DerObjectIdentifier(NativeConstants.sz_id_aa_ets_revocationValues)] != null)
            return NativeConstants.CADES_X_LONG_TYPE_1;
        return unsigned[new DerObjectIdentifier(NativeConstants.sz_id_aa_signatureTimeStampToken)] != null
            ? NativeConstants.CADES_T
            : NativeConstants.CADES_BES;
    }

    /// <summary>
    /// Splits an attached CMS signature into (document, detached signature); throws when the bytes
    /// are not a CMS signature or carry no document.
    /// </summary>
    public static (byte[] document, byte[] signature) Detach(this byte[] attachedSignature)
    {
        var contentInfo = ContentInfo.GetInstance(Asn1Object.FromByteArray(attachedSignature));
        var signedData = SignedData.GetInstance(contentInfo.Content);
        var content = signedData.EncapContentInfo.Content
            ?? throw new InvalidOperationException("The signature carries no document.");

        var detached = new SignedData(signedData.DigestAlgorithms, new ContentInfo(signedData.EncapContentInfo.ContentType, null),
            signedData.Certificates, signedData.CRLs, signedData.SignerInfos);
        return (Asn1OctetString.GetInstance(content).GetOctets(), new ContentInfo(contentInfo.ContentType, detached).GetEncoded());
    }
}
