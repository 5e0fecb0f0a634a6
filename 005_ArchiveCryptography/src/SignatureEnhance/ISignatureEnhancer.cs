/*
 * Counts signers; verification and enhancement return new signature bytes together with a date.
 */
namespace Archive.Cryptography.SignatureEnhance;

public interface ISignatureEnhancer
{
    int GetNumberOfSigners(byte[] signature);

    (byte[], DateTime) VerifyAndEnhanceSignature(byte[] signatureRaw, EnhancementParameters parameters);
}
