using Archive.BE.Signature;
using Archive.DAL.Base;
using Archive.DAL.Base.Entitys;
using Archive.DAL.Extensions;
using Archive.DAL.Interfaces.Repositories;
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.AdditionalOcspServiceRepository
{
    internal class AdditionalOcspServiceRepository : IAdditionalOcspServiceRepository
    {
        private readonly ArchiveDbContext _context;

        public AdditionalOcspServiceRepository(ArchiveDbContext context) => _context = context;

        /// <summary>
        /// With a storage list, only records whose UserId belongs to one of those storages' source
        /// systems are kept, and records without a UserId are dropped. For example, if manageable
        /// is [3] and storage 3 belongs to source system 7, only records with UserId 7 return. With
        /// null, records without a UserId are kept, plus those owned by any non-deleted source
        /// system that has a storage.
        /// </summary>
        public async Task<List<AdditionalService>> GetAllAsync(List<int> manageable,
            CancellationToken cancellationToken)
        {
            var query = _context.AdditionalOcspServices
                .AsNoTracking()
                .AsQueryable();

            if (manageable != null)
            {
                var userIds = await _context.SourceSystemStorages
                    .AsNoTracking()
                    .Include(x => x.SourceSystem)
                    .Where(x => !x.SourceSystem.IsDeleted && manageable.Contains(x.StorageId))
                    .Select(x => x.SourceSystemId)
                    .Distinct()
                    .ToListAsync(cancellationToken);

                // UserId is compared with SourceSystemId values, so a record's owner is a source
                // system; the id list is sent to the database as an IN-style filter.
                query = query.Where(x => x.UserId.HasValue && userIds.Contains(x.UserId.Value));
            }
            else
            {
                var userIds = await _context.SourceSystemStorages
                    .AsNoTracking()
                    .Include(x => x.SourceSystem)
                    .Where(x => !x.SourceSystem.IsDeleted)
                    .Select(x => x.SourceSystemId)
                    .Distinct()
                    .ToListAsync(cancellationToken);

                query = query.Where(x => !x.UserId.HasValue || (x.UserId.HasValue && userIds.Contains(x.UserId.Value)));
            }

            return (await query
                .ToListAsync(cancellationToken))
                .Select(x => x.ToDomain())
                .ToList();
        }

        /// <summary>
        /// The returned Id comes from the domain object passed in, not from the saved entity.
        /// </summary>
        public async Task<Guid> AddAsync(AdditionalService additionalOcspService)
        {
            var entity = additionalOcspService.ToEntity();

            await _context.AdditionalOcspServices.AddAsync(entity);
            await _context.SaveChangesAsync();
            return additionalOcspService.Id;
        }

        public async Task<int> CountAllAsync() => await _context.AdditionalOcspServices.CountAsync();

        public async Task<int> CountIssuerAsync(string issuerCn) =>
            await _context.AdditionalOcspServices.CountAsync(x => x.IssuerCertificateCn == issuerCn);

        /// <summary>
        /// A new entity is built from the domain object and attached by key only. If no stored row
        /// has that key, SaveChangesAsync fails with a concurrency exception, because no row is
        /// affected.
        /// </summary>
        public async Task DeleteAsync(AdditionalService additionalOcspService)
        {
            var entity = additionalOcspService.ToEntity();

            _context.AdditionalOcspServices.Remove(entity);
            await _context.SaveChangesAsync();
        }

        public async Task DeleteByIdAsync(Guid id)
        {
            // Ids are stored as strings, so the Guid is converted before the key lookup. A missing
            // record throws InvalidOperationException instead of returning quietly.
            var entity = await _context.AdditionalOcspServices.FindAsync(id.ToString());

            if (entity == null)
                throw new InvalidOperationException($"Error. Additional OCSP service not found with identifier \"{id}\".");

            _context.AdditionalOcspServices.Remove(entity);
            await _context.SaveChangesAsync();
        }

        public async Task DeleteByIssuerAsync(string issuerCn)
        {
            // The query is only run when RemoveRange enumerates it. If nothing matches, nothing is
            // removed and no error is raised.
            var entity = _context.AdditionalOcspServices.Where(x => x.IssuerCertificateCn == issuerCn);

            _context.AdditionalOcspServices.RemoveRange(entity);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// All four values must match exactly. A null tspUrl or userId matches only rows where that
        /// column is null. ocspUrl must not be null, since its ToString is called.
        /// </summary>
        public async Task<bool> ExistsAsync(string issuerCn, Uri ocspUrl, Uri tspUrl, int? userId,
            CancellationToken cancellationToken)
        {
            var ocspUrlString = ocspUrl.ToString();
            var tspUrlString = tspUrl?.ToString();

            return await _context.AdditionalOcspServices
                .AsNoTracking()
                .AnyAsync(x => x.IssuerCertificateCn == issuerCn
                               && x.OcspUrl == ocspUrlString
                               && x.TspUrl == tspUrlString
                               && x.UserId == userId, cancellationToken);
        }

        public async Task<bool> UserCanChangeByIdAsync(List<int> manageable, string id, CancellationToken cancellationToken)
        {
            // A null storage list grants the right to change anything, without a database query.
            if (manageable == null) 
                return true;

            var userIds = await _context.SourceSystemStorages
                .AsNoTracking()
                .Include(x => x.SourceSystem)
                .Where(x => !x.SourceSystem.IsDeleted && manageable.Contains(x.StorageId))
                .Select(x => x.SourceSystemId)
                .ToListAsync(cancellationToken);

            // FirstAsync throws InvalidOperationException when no record has this id. A record
            // without a UserId always yields false.
            var archiDoc = await _context.AdditionalOcspServices
                .AsNoTracking()
                .FirstAsync(x => x.Id == id, cancellationToken);

            return archiDoc.UserId.HasValue && userIds.Contains(archiDoc.UserId.Value);
        }

        public async Task<bool> ExistsByIdAsync(string id, CancellationToken cancellationToken) =>
            await _context.AdditionalOcspServices
                .AsNoTracking()
                .AnyAsync(x => x.Id == id, cancellationToken);

        /// <summary>
        /// Works like ExistsByIdAsync, but takes a Guid and compares its string form.
        /// SingleOrDefaultAsync would throw if two rows matched.
        /// </summary>
        public async Task<bool> ExistsIdAsync(Guid id) =>
            await _context.AdditionalOcspServices
                .AsNoTracking()
                .SingleOrDefaultAsync(x => x.Id == id.ToString()) != null;

        public async Task<bool> ExistsIssuerAsync(string issuerCn) => 
            await _context.AdditionalOcspServices.AnyAsync(x => x.IssuerCertificateCn == issuerCn);

        public async Task<AdditionalService> GetByIdAsync(Guid id)
        {
            var entity = await _context.AdditionalOcspServices
                .AsNoTracking()
                .SingleOrDefaultAsync(x => x.Id == id.ToString());

            if (entity == null)
                throw new InvalidOperationException($"Error. Additional OCSP service not found with identifier \"{id}\".");

            return entity.ToDomain();
        }

        /// <summary>
        /// The query is deferred. It runs when the caller enumerates the result, not when the task
        /// completes, so the context must still be alive then. Task.FromResult only wraps the
        /// unexecuted sequence.
        /// </summary>
        public Task<IEnumerable<AdditionalService>> GetByIdsAsync(IEnumerable<Guid> ids)
        {
            var idStrings = ids.Select(x => x.ToString());
            var entities = _context.AdditionalOcspServices
                .AsNoTracking()
                .Where(x => idStrings.Contains(x.Id))
                .AsEnumerable();

            return Task.FromResult(entities.Select(x => x.ToDomain()));
        }

        public Task<IEnumerable<AdditionalService>> GetByIssuerAsync(string issuerCn)
        {
            var entities = _context.AdditionalOcspServices
                .AsNoTracking()
                .Where(x => x.IssuerCertificateCn == issuerCn)
                .AsEnumerable();

            return Task.FromResult(entities.Select(x => x.ToDomain()));
        }

        public Task<IEnumerable<AdditionalService>> GetByIssuerOrderedAsync(string issuerCn)
        {
            var entities = _context.AdditionalOcspServices
                .AsNoTracking()
                .Where(x => x.IssuerCertificateCn == issuerCn)
                .OrderBy(x => x.OcspUrlPriority)
                .AsEnumerable();

            return Task.FromResult(entities.Select(x => x.ToDomain()));
        }

        public async Task UpdateAsync(AdditionalService additionalOcspService)
        {
            var entity = additionalOcspService.ToEntity();
            // Update marks every column as modified, so all stored values are overwritten with
            // those of the domain object.
            _context.Update(entity);
            await _context.SaveChangesAsync();
        }

        public async Task UpdateAsync(IEnumerable<AdditionalService> additionalOcspServices)
        {
            var entities = additionalOcspServices.Select(x => x.ToEntity());
            // All the updates are saved together in one SaveChangesAsync call. If any row is
            // missing, the whole save fails.
            _context.AdditionalOcspServices.UpdateRange(entities);
            await _context.SaveChangesAsync();
        }
    }
}
