/*
 * Maps a client certificate to a check result by looking up its lowercased thumbprint in the
 * certificate repository. The regular variant recognises only source-system users. The admin
 * variant first tries a superuser match and then falls back to the same user lookup. When nothing
 * matches, the result only has IsValid set to false.
 */
using Archive.BE.Auth;
using Archive.DAL.UsersRepository;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Archive.BL.AuthLogic
{
// ReSharper disable once InconsistentNaming
    public class CertificateValidationBl : ICertificateValidationBl
    {
        private readonly ICertificateRepository _certRepo;

        public CertificateValidationBl(ICertificateRepository certRepo)
        {
            _certRepo = certRepo;
        }

        public async Task<CertificateCheckResult> CheckCertificate(X509Certificate2 certificate)
        {
            // Lowercasing makes the match use the lowercase hex form, whatever case
            // X509Certificate2 reports the thumbprint in.
            var ss = await _certRepo.GetUserOrDefaultByThumbprintAsync(certificate.Thumbprint.ToLower());
            if (ss != null)
            {
                // A matched user yields the source system's id and name plus its storage claims,
                // with IsSuperUser false.
                return new CertificateCheckResult
                {
                    IsValid = true,
                    IsSuperUser = false,
                    SourceSystem =
                        new SourceSystemQuickLook
                        {
                            Id = ss.Id,
                            Name = ss.Name
                        },
                    StorageClaims = ss.StorageClaims
                };
            }

            // Only IsValid is set here; every other field keeps its default.
            return new CertificateCheckResult
            {
                IsValid = false
            };
        }
    }

    /// <summary>
    /// Admin-side validator that also accepts superuser certificates.
    /// </summary>
    public class CertificateValidationBlAdmin : ICertificateValidationBl
    {
        private readonly ICertificateRepository _certRepo;

        public CertificateValidationBlAdmin(ICertificateRepository certRepo)
        {
            _certRepo = certRepo;
        }

        public async Task<CertificateCheckResult> CheckCertificate(X509Certificate2 contextClientCertificate)
        {
            // Check if superuser certificate
            var superuserId = await _certRepo.GetSuperuserAsync(contextClientCertificate.Thumbprint.ToLower());
            // The superuser check runs first, so a thumbprint stored as both superuser and user is
            // treated as superuser. In that case SourceSystem and StorageClaims are left unset.
            if (superuserId != null)
            {
                return new CertificateCheckResult
                {
                    IsValid = true,
                    IsSuperUser = true,
                    SuperuserId = superuserId.Id
                };
            }

            // Check if usual user certificate
            var ss = await _certRepo.GetUserOrDefaultByThumbprintAsync(contextClientCertificate.Thumbprint.ToLower());
            if (ss != null)
            {
                return new CertificateCheckResult
                {
                    IsValid = true,
                    IsSuperUser = false,
                    SourceSystem =
                        new SourceSystemQuickLook
                        {
                            Id = ss.Id,
                            Name = ss.Name
                        },
                    StorageClaims = ss.StorageClaims
                };
            }

            //fail
            return new CertificateCheckResult
            {
                IsValid = false
            };
        }
    }
}
