/*
 * Holds a certificate's thumbprint, modification time and optional raw bytes. Expiration date and
 * subject name are read from Raw through CertificateExtractor on each call, and are null when Raw
 * is null.
 */
using Archive.Cryptography.Helpers;
using Archive.Cryptography.Models;

namespace Archive.BE.Auth;

public class Certificate
{
    public string Thumbprint { get; set; }
    public DateTime? Modified { get; set; }
    public byte[]? Raw { get; set; }

    public Certificate(string thumbprint, DateTime? modified, byte[]? certificateRaw)
    {
        Thumbprint = thumbprint;
        Modified = modified;
        Raw = certificateRaw;
    }

    public DateTimeOffset? GetExpirationDate()
    {
        if (Raw is not null)
        {
            return CertificateExtractor.ExtractExpirationDate(Raw);
        }

        return null;
    }

    public DistinguishedName? GetSubjectName()
    {
        if (Raw is not null)
        {
            return CertificateExtractor.ExtractSubjectName(Raw);
        }

        return null;
    }

    /// <summary>
    /// Afterwards both getters return null, while Thumbprint and Modified remain.
    /// </summary>
    public void DropRaw()
        => Raw = null;
}
