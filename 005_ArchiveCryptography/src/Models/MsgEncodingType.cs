/*
 * Encoding types; All ORs both flags, so 65536 | 1 gives 65537.
 */
namespace Archive.Cryptography.Models;

public enum MsgEncodingType : int
{
    PKCS_7_ASN_ENCODING = 65536,

    X509_ASN_ENCODING = 1,

    All = PKCS_7_ASN_ENCODING | X509_ASN_ENCODING,
}
