/*
 * Gives a certificate, whether it has a private key, and a native handle.
 */
using System.Security.Cryptography.X509Certificates;

namespace Archive.Cryptography.Models;

public interface IX509CertificateHolder
{
    X509Certificate2 Certificate { get; }

    bool HasPrivateKey { get; }

    nint Handle { get; }
}
