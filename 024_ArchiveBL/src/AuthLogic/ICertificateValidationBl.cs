/*
 * Contract that turns a client certificate into a certificate check result.
 */
using Archive.BE.Auth;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Archive.BL.AuthLogic;

public interface ICertificateValidationBl
{
    Task<CertificateCheckResult> CheckCertificate(X509Certificate2 certificate);
}
