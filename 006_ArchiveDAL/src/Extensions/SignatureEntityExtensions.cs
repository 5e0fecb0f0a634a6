/*
 * Maps a stored signature row to the Signature domain object, copying the entity's UpdateDate into
 * ExpirationDate and DocumentSign into Raw.
 */
using Archive.BE.Signature;
using Archive.DAL.Base.Entitys;

namespace Archive.DAL.Extensions;

internal static class SignatureEntityExtensions
{
    internal static Signature ToDomainObject(this SignatureEntity signatureEntity)
    {
        return new Signature()
        {
            Id = signatureEntity.Id,
            Raw = signatureEntity.DocumentSign,
            ExpirationDate = signatureEntity.UpdateDate,
            SignerCertificateIssuerCn = signatureEntity.SignerCertificateIssuerCn
        };
    }
}
