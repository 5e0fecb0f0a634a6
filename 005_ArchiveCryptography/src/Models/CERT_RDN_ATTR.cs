/*
 * One name attribute: identifier string, value type code and raw value blob.
 */
namespace Archive.Cryptography.Models;

public struct CERT_RDN_ATTR
{
    public string pszObjId;

    public int dwValueType;

    public CRYPTOAPI_BLOB Value;
};
