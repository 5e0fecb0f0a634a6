using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

/// <summary>
/// Managed copy of a native CERT_NAME_INFO: its relative distinguished names in order.
/// </summary>
public class CertNameInfo
{
    public List<CertRdn> CertRdns { get; } = new();

    public CertNameInfo(nint pNameInfo)
    {
        var nameInfo = Marshal.PtrToStructure<CERT_NAME_INFO>(pNameInfo);
        for (var i = 0; i < nameInfo.cRDN; i++)
        {
            CertRdns.Add(new CertRdn(Marshal.PtrToStructure<CERT_RDN>(nameInfo.rgRDN + i * Marshal.SizeOf<CERT_RDN>())));
        }
    }
}
