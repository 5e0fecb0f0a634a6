using Archive.Cryptography.Models;

namespace Archive.Cryptography.AsnHelper;

/// <summary>
/// Checks the mathematics of a detached CMS signature over its document, one result per signer.
/// </summary>
public interface ISignatureParser
{
    SignatureCheckResult CheckSignatureMaths(byte[] signature, byte[] document);
}
