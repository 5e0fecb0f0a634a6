using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

/// <summary>
/// Managed copy of a native CERT_INFO: the encoded issuer and subject names and the expiry date.
/// </summary>
public class CertInfo
{
    public CryptDataBlob Issuer { get; }

    public CryptDataBlob Subject { get; }

    public DateTimeOffset NotAfter { get; }

    public CertInfo(nint pCertInfo)
    {
        var certInfo = Marshal.PtrToStructure<CERT_INFO>(pCertInfo);
        Issuer = new CryptDataBlob(certInfo.Issuer);
        Subject = new CryptDataBlob(certInfo.Subject);
        NotAfter = certInfo.NotAfter.ToDateTimeOffset();
    }
}
