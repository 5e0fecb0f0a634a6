/*
 * Count cRDN pairs with pointer rgRDN, which addresses that many native RDN entries.
 */
namespace Archive.Cryptography.Models;

public struct CERT_NAME_INFO
{
    public uint cRDN;

    public nint rgRDN;
}
