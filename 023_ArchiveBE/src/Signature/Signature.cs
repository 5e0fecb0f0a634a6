/*
 * A stored signature: its id, raw bytes, expiration date, algorithm OID, validity flag and signer
 * certificate issuer CN.
 */
using System.Security.Cryptography;

namespace Archive.BE.Signature;

public class Signature {
    public long           Id                         { get; set; }
    public DateTime       ExpirationDate             { get; set; }
    public byte[]         Raw                        { get; set; }
    public Oid            Algorithm                  { get; set; }
    public bool           IsValid                    { get; set; }
    public string?        SignerCertificateIssuerCn  { get; set; }
}
