/*
 * Overrides superuser lookup so that it really queries the database, where the base class always
 * answers null. It uses the base class's protected Context and keeps its own reference to the same
 * logger. Each call opens a logging scope and logs its start and its end with elapsed
 * milliseconds. It returns an untracked domain object, or null when nothing matches.
 */
using Archive.BE.Auth;
using Archive.DAL.Base;
using Archive.DAL.Base.Entitys;
using Archive.DAL.Extensions;
using Archive.DAL.UsersRepository.Logging;
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.UsersRepository
{
    public class AdminCertificateRepository(ArchiveDbContext context,  ICertificateRepositoryLogger logger)
        : CertificateRepository(context, logger)
    {
        private readonly ICertificateRepositoryLogger _logger = logger;

        public override async Task<Superuser?> GetSuperuserAsync(string thumbprint)
        {
            using var loggingFunctionScope = _logger.BeginFunctionScope(nameof(GetSuperuserAsync));
            try
            {
                _logger.DebugFunctionBegin(nameof(GetSuperuserAsync));
                var sw = System.Diagnostics.Stopwatch.StartNew();
                // Lowercasing both sides makes the thumbprint match case-insensitive. AsNoTracking
                // keeps the read-only entity out of the change tracker.
                var superuserEntity = await Context.Superusers.AsNoTracking().FirstOrDefaultAsync(x => x.Thumbprint.ToLower() == thumbprint.ToLower());

                if(superuserEntity == null)
                {
                    _logger.DebugSuperuserNotFound(thumbprint);
                    // The end is logged before each return, so both the found path and the
                    // not-found path report a duration.
                    _logger.DebugFunctionEnd(nameof(GetSuperuserAsync), duration: sw.ElapsedMilliseconds);
                    return null;
                }

                _logger.DebugSuperuserFound(thumbprint);
                var result = superuserEntity.ToDomainObject();
                _logger.DebugFunctionEnd(nameof(GetSuperuserAsync), duration: sw.ElapsedMilliseconds);
                return result;
            }
            finally
            {
                loggingFunctionScope?.Dispose();
            }
        }

    }
}
