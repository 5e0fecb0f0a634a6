/*
 * One relative distinguished name: attribute count and pointer to that many attribute entries.
 */
namespace Archive.Cryptography.Models;

public struct CERT_RDN
{
    public int cRDNAttr;

    public nint rgRDNAttr;
}
