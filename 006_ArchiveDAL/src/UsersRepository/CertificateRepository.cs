/*
 * Maps a certificate thumbprint to the source system that owns it. It returns that system as a
 * domain object with its storages, claims and certificate loaded. The lookup takes two queries:
 * GetCertificateAsync finds the certificate and its bare source system, then GetUserByIdAsync
 * reloads that system by id through the include chain in GetUsers. Superuser lookup returns null
 * here, and subclasses override it using the protected Context.
 */
using System.Linq.Expressions;
using Archive.BE.Auth;
using Archive.DAL.Base;
using Archive.DAL.Base.Entitys;
using Archive.DAL.Extensions;
using Archive.DAL.UsersRepository.Logging;
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.UsersRepository
{
    public class CertificateRepository : ICertificateRepository
    {
        protected ArchiveDbContext Context;

        private readonly ICertificateRepositoryLogger _logger;

        public CertificateRepository(ArchiveDbContext context, ICertificateRepositoryLogger logger)
        {
            this.Context = context;
            _logger = logger;
        }

        /// <inheritdoc/>
        public async Task<SourceSystem?> GetUserOrDefaultByThumbprintAsync(string thumbprint)
        {
            using var loggingFuncitonScope = _logger.BeginFunctionScope(nameof(GetUserOrDefaultByThumbprintAsync));
            try
            {
                _logger.DebugFunctionBegin(nameof(GetUserOrDefaultByThumbprintAsync));
                var sw = System.Diagnostics.Stopwatch.StartNew();
                // The thumbprint match ignores case, so "AB12" and "ab12" find the same
                // certificate row.
                var certificateEntity = await GetCertificateAsync(thumbprint);

                if (certificateEntity == null)
                {
                    _logger.DebugUserNotFound(thumbprint);
                    _logger.DebugFunctionEnd(nameof(GetUserOrDefaultByThumbprintAsync), duration: sw.ElapsedMilliseconds);
                    return null;
                }

                _logger.DebugUserFound(certificateEntity.SourceSystem.Id, certificateEntity.SourceSystem.Name);

                // The certificate query includes only the source system itself, not its storages
                // or claims. So the source system is fetched again by id with the full include
                // graph.
                var userEntity = await GetUserByIdAsync(certificateEntity.SourceSystem.Id);

                // If the second query finds no source system, null is returned even though a
                // certificate matched.
                var res = userEntity?.ToDomainObject();
                _logger.DebugFunctionEnd(nameof(GetUserOrDefaultByThumbprintAsync), duration: sw.ElapsedMilliseconds);
                return res;
            }
            finally
            {
                loggingFuncitonScope?.Dispose();
            }

        }

        /// <inheritdoc/>
        public virtual Task<Superuser?> GetSuperuserAsync(string thumbprint)
        {
            // This class has no superuser source, so callers get null unless
            // AdminCertificateRepository is the registered implementation.
            return Task.FromResult<Superuser?>(null);
        }

        protected virtual async Task<SourceSystemEntity?> GetUserByIdAsync(int userId)
        {
            return await GetUsers().FirstOrDefaultAsync(x => x.Id == userId);
        }

        /// <summary>
        /// Returns a tracked, unexecuted query, and callers add their filter before it runs. The
        /// second include chain reaches the claims through the same storage navigation.
        /// </summary>
        protected IQueryable<SourceSystemEntity> GetUsers()
        {
            return Context.SourceSystems
                .Include(x => x.SourceSystemStorages)
                    .ThenInclude(x => x.Storage)
                .Include(x => x.SourceSystemStorages)
                    .ThenInclude(x => x.SourceSystemStorageClaims)
                        .ThenInclude(x => x.Claim)
                .Include(x => x.Certificate);
        }

        /// <summary>
        /// When several rows share a thumbprint ignoring case, FirstOrDefaultAsync returns just one
        /// of them.
        /// </summary>
        protected async Task<SourceSystemCertificateEntity?> GetCertificateAsync(string thumbprint)
        {
            return await Context.SourceSystemCertificates
                .AsNoTracking()
                .Include(x => x.SourceSystem)
                .FirstOrDefaultAsync(x => x.Thumbprint.ToLower() == thumbprint.ToLower());
        }
    }
}
