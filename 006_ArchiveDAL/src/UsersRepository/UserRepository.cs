/*
 * Reads and writes archive administrators ("superusers"), client information systems ("source
 * systems") with their certificates, and storages together with the per-storage claim sets that
 * link systems to storages. Every public method works through the single injected ArchiveDbContext
 * and saves its own changes. Superusers are soft-deleted through a numeric State: queries keep
 * only State 1, and deletion sets 2. Source systems and storages are soft-deleted through an
 * IsDeleted flag. The private "NotDeleted" helpers in the region at the end filter out those flags
 * and load the related link, claim and certificate rows that the update and delete methods then
 * change in place.
 */
using Archive.BE;
using Archive.BE.Auth;
using Microsoft.EntityFrameworkCore;
using Archive.DAL.Base;
using Archive.DAL.Base.Entitys;
using Archive.DAL.Extensions;
using Archive.Helpers;

namespace Archive.DAL.UsersRepository
{
    /// <summary>
    /// Реализация <see cref="IUserRepository" />.
    /// </summary>
    public class UserRepository : IUserRepository
    {
        /// <summary>
        /// Shared by every method, so all saves and transactions in one instance go through the
        /// same change tracker.
        /// </summary>
        private readonly ArchiveDbContext _context;

        public UserRepository(ArchiveDbContext context)
        {
            _context = context;
        }

        /// <inheritdoc />
        public async Task<List<Superuser>> GetSuperusersAsync()
        {
            // Only rows with State 1 are returned; rows soft-deleted by DeleteSuperuserAsync carry
            // State 2 and are skipped.
            var superuserEntities = await _context.Superusers
                .AsNoTracking()
                .Where(x => x.State == 1)
                .ToListAsync();

            return superuserEntities.Select(x => x.ToDomainObject()).ToList();
        }

        /// <inheritdoc />
        public async Task<Superuser> GetSuperuserAsync(int id)
        {
            // Two round trips: this check throws for a missing or State-2 id, so the query below
            // is expected to find a row.
            if (!await ExistsSuperuserAsync(id))
            {
                throw new InvalidOperationException($"Superuser not found with {nameof(id)} = {id}.");
            }

            var superuserEntity = await _context.Superusers
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.State == 1 && x.Id == id);

            return superuserEntity.ToDomainObject();
        }

        /// <inheritdoc />
        public async Task<int> AddSuperuserAsync(string name, string thumbprint)
        {
            // The database generates Id; after SaveChangesAsync the tracked entry holds it, which
            // is why the id is read from entry.Entity after the save.
            var entry = await _context.Superusers.AddAsync(new SuperuserEntity
            {
                Name = name,
                Thumbprint = thumbprint,
                State = 1
            });

            await _context.SaveChangesAsync();
            return entry.Entity.Id;
        }

        /// <inheritdoc />
        public async Task UpdateSuperuserAsync(Superuser superuser)
        {
            if (!await ExistsSuperuserAsync(superuser.Id))
            {
                throw new InvalidOperationException($"Superuser not found with id = {superuser.Id}.");
            }

            // A fresh detached entity is built and passed to Update, so every mapped column is
            // written, including a null Certificate.Raw, and State is forced back to 1.
            var superuserEntity = new SuperuserEntity
            {
                Id = superuser.Id,
                Thumbprint = superuser.Certificate.Thumbprint,
                Name = superuser.Name,
                CertificateRaw = superuser.Certificate.Raw,
                State = 1
            };

            _context.Superusers.Update(superuserEntity);

            await _context.SaveChangesAsync();
        }

        /// <inheritdoc />
        public async Task DeleteSuperuserAsync(int id)
        {
            // The lookup ignores State, so an already deleted superuser is found again and simply
            // re-saved as deleted.
            var superuserEntity = await _context.Superusers
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == id);

            if (superuserEntity is null)
            {
                throw new InvalidOperationException($"Superuser not found with {nameof(id)} = {id}.");
            }

            superuserEntity.State = 2;
            // Replacing the thumbprint with a fixed placeholder means ExistsThumbprint no longer
            // matches the old value, so the same certificate can be registered again.
            superuserEntity.Thumbprint = "xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx";

            // The row was read with AsNoTracking, so Update attaches it and marks all columns
            // modified for the save.
            _context.Superusers.Update(superuserEntity);
            await _context.SaveChangesAsync();
        }


        /// <inheritdoc />
        public async Task<bool> ExistsSuperuserAsync(int id)
        {
            return await _context.Superusers
                .AsNoTracking()
                .AnyAsync(x => x.State == 1 && x.Id == id);
        }


        /// <inheritdoc />
        public async Task<int> AddStorageAsync(Storage storage)
        {
            var st = await _context.Storages.AddAsync(new StorageEntity
            {
                Name = storage.Name,
                IsDeleted = false
            });
            await _context.SaveChangesAsync();

            return st.Entity.Id;
        }

        /// <inheritdoc />
        public async Task<int> AddStorageWithUserAsync(
            Storage storage,
            SourceSystemQuickLook user,
            CancellationToken cancellationToken)
        {
            // The first save is needed to obtain the generated storage Id before the link row that
            // references it can be built.
            var st = await _context.Storages.AddAsync(new StorageEntity
            {
                Name = storage.Name,
                IsDeleted = false
            }, cancellationToken);
            await _context.SaveChangesAsync(cancellationToken);

            var storageId = st.Entity.Id;
            // The calling system gets every value of ClaimEnum on the new storage; one claim row
            // is made per enum value, cast to short for ClaimId.
            await _context.SourceSystemStorages.AddAsync(new SourceSystemStorageEntity
            {
                StorageId = storageId,
                SourceSystemId = user.Id,
                SourceSystemStorageClaims = Enum
                        .GetValues<Enums.Policys.ClaimEnum>()
                        .Select(x => new SourceSystemStorageClaimEntity
                        {
                            ClaimId = (short)x,
                        })
                        .ToList()
            }, cancellationToken);
            await _context.SaveChangesAsync(cancellationToken);

            return storageId;
        }


        /// <inheritdoc />
        public async Task<int> AddSourceSystemAsync(SourceSystem user)
        {
            // The three saves below share this transaction; each save is needed because the link
            // and certificate rows use the system Id generated by the first one.
            await using var transaction = await _context.Database.BeginTransactionAsync();
            var s = await _context.SourceSystems.AddAsync(new SourceSystemEntity()
            {
                Name = user.Name,
                NotificationAddress = user.NotificationAddress,
                IsDeleted = false
            });

            await _context.SaveChangesAsync();

            // One link row per entry in user.StorageClaims, each carrying its claims as short ids;
            // an empty StorageClaims adds no links.
            await _context.SourceSystemStorages.AddRangeAsync(user.StorageClaims.Select(stCl => new SourceSystemStorageEntity()
            {
                SourceSystemId = s.Entity.Id,
                StorageId = stCl.Storage.Id,
                SourceSystemStorageClaims = stCl.Claims.Select(c => new SourceSystemStorageClaimEntity() { ClaimId = (short)c }).ToList()
            }));
            await _context.SaveChangesAsync();


            // Modified uses local time from DateTime.Now.
            await _context.SourceSystemCertificates.AddAsync(new SourceSystemCertificateEntity
            {
                SourceSystemId = s.Entity.Id,
                Thumbprint = user.Certificate.Thumbprint,
                CertificateRaw = user.Certificate.Raw,
                Modified = DateTime.Now
            });

            await _context.SaveChangesAsync();
            await _context.Database.CommitTransactionAsync();
            return s.Entity.Id;
        }

        /// <inheritdoc />
        public async Task UpdateSourceSystemAsync(SourceSystem request)
        {
            ArgumentNullException.ThrowIfNull(request);

            // The helper is synchronous and returns a tracked entity with its links, claims and
            // certificate loaded, so edits below are saved by the final SaveChangesAsync.
            var ss = GetNotDeletedSourceSystemAsync(request.Id);
            if (ss is null)
            {
                throw new InvalidOperationException($"Информационная система с идентификатором {request.Id} не найдена.");
            }

            // A null field means "leave unchanged"; a blank or whitespace address is stored as
            // null, so an empty string clears the address.
            if (request.NotificationAddress is not null)
            {
                ss.NotificationAddress = string.IsNullOrWhiteSpace(request.NotificationAddress) ? null : request.NotificationAddress;
            }

            if (request.Name is not null)
            {
                ss.Name = request.Name;
            }

            if (request.StorageClaims is not null && request.StorageClaims.Count > 0)
            {
                // Existing links whose storage appears in the request are removed and rebuilt with
                // the requested claims; links to storages not named in the request stay. Example:
                // links to storages 1 and 2, request for 2 and 3 → link 1 kept, 2 replaced, 3
                // added.
                var removeSsSt = ss.SourceSystemStorages.IntersectBy(request.StorageClaims.Select(sc => sc.Storage.Id), ssSt => ssSt.StorageId);

                _context.SourceSystemStorages.RemoveRange(removeSsSt);

                await _context.SourceSystemStorages.AddRangeAsync(request.StorageClaims.Select(sc => new SourceSystemStorageEntity
                {
                    StorageId = sc.Storage.Id,
                    SourceSystem = ss,
                    SourceSystemStorageClaims = sc.Claims.Select(c => new SourceSystemStorageClaimEntity { ClaimId = (short)c }).ToList()
                }));

            }

            if (request.Certificate is not null)
            {
                var cr = await _context.SourceSystemCertificates.FirstOrDefaultAsync(c => c.SourceSystemId == request.Id);
                // The comparison is case-insensitive, and the stored value is always lower-cased;
                // a blank thumbprint leaves the stored one untouched.
                if (!string.IsNullOrWhiteSpace(request.Certificate.Thumbprint) && cr.Thumbprint.ToLower() != request.Certificate.Thumbprint.ToLower())
                {
                    cr.Thumbprint = request.Certificate.Thumbprint.ToLower();
                }
                if (request.Certificate.Raw != null)
                {
                    cr.CertificateRaw = request.Certificate.Raw;
                }

                // Modified is refreshed whenever a certificate object is supplied, even if neither
                // field changed.
                cr.Modified = DateTime.Now;
            }

            await _context.SaveChangesAsync();
        }

        /// <inheritdoc />
        public async Task UpdateStorageAsync(Storage storage)
        {
            ArgumentNullException.ThrowIfNull(storage);
            // The storage comes back tracked, so setting Name is enough for SaveChangesAsync to
            // write it; a blank name leaves the old one.
            var st = await GetNotDeletedStorageAsync(storage.Id);
            if (st is null)
            {
                throw new InvalidOperationException($"Хранилище с идентификатором {storage.Id} не найдено.");
            }

            if (!string.IsNullOrWhiteSpace(storage.Name))
            {
                st.Name = storage.Name;
            }

            await _context.SaveChangesAsync();
        }


        /// <inheritdoc />
        public async Task<Storage?> GetStorageOrDefaultAsync(int storageId)
            => (await GetNotDeletedStorageAsync(storageId))?.ToDomainObject();

        /// <inheritdoc />
        public async Task<StorageQuickLook> GetStorageQuickLookAsync(int storageId, CancellationToken cancellationToken)
        {
            // FirstAsync throws when no row matches, and the query does not filter IsDeleted, so
            // deleted storages are still returned.
            var st = await _context.Storages.AsNoTracking().FirstAsync(x => x.Id == storageId, cancellationToken);

            return new StorageQuickLook
            {
                Id = st.Id,
                Name = st.Name
            };
        }

        /// <inheritdoc />
        public async Task<List<StorageQuickLook>> GetStoragesAsync()
            => await GetNotDeletedStoragesAsync()
                .Select(s => s.ToDomainObjectQuickLook())
                .ToListAsync();

        /// <inheritdoc />
        public async Task<SourceSystem?> GetSourceSystemOrDefaultAsync(int userId)
            => (await _context.SourceSystems
                    .Include(s => s.SourceSystemStorages)
                    .ThenInclude(s => s.SourceSystemStorageClaims)
                    .ThenInclude(c => c.Claim)
                    .Include(s => s.SourceSystemStorages)
                    .ThenInclude(s => s.Storage)
                    .Include(s => s.Certificate)
                    .FirstOrDefaultAsync(s => s.Id == userId && !s.IsDeleted))
                ?.ToDomainObject();

        /// <inheritdoc />
        public Task<List<SourceSystemQuickLook>> GetSourceSystemsAsync(List<int>? storageIds = null)
        {
            // The storage filter runs in memory after all source systems and their links have been
            // loaded; the work is synchronous and wrapped with Task.FromResult.
            return Task.FromResult(GetNotDeletedSourceSystemsAsync(storageIds)
                                    .Select(s => s.ToDomainObjectQuickLook())
                                    .ToList());
        }

        /// <inheritdoc />
        public async Task<string?> GetNotificationAddressOrDefaultAsync(int userId)
        {
            // IsDeleted is not filtered here, so a soft-deleted system's address is still
            // returned; a missing id throws instead of yielding null.
            var sourceSystemEntity = await _context.SourceSystems
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.Id == userId);

            if (sourceSystemEntity is null)
            {
                throw new InvalidOperationException($"Не найден пользователь с идентификатором {userId}.");
            }

            return sourceSystemEntity.NotificationAddress;
        }

        /// <inheritdoc />
        public async Task DeleteStorageAsync(int storageId)
        {
            // With the default ignoreDeleted true, ExistsStorageAsync also accepts a storage
            // already flagged deleted, so FindAsync below finds a row and the null-forgiving
            // operator holds.
            await EnsureStorageExists(storageId);

            var entity = (await _context.Storages.FindAsync(storageId))!;
            var sourceSystemStorageEntities = await _context.SourceSystemStorages
                .Include(x => x.SourceSystem)
                .Include(x => x.SourceSystemStorageClaims)
                .Where(x => x.StorageId == storageId)
                .ToListAsync();

            foreach (var sourceSystemStorageEntity in sourceSystemStorageEntities)
            {
                // The count is taken from the database before anything is saved, so it still
                // includes this link. Example: a system linked to storages 3 and 7 has count 2 and
                // survives deleting 3; a system linked only to 3 has count 1 and is flagged
                // deleted.
                if (await _context.SourceSystemStorages.CountAsync(x => x.SourceSystemId == sourceSystemStorageEntity.SourceSystemId) == 1)
                {
                    sourceSystemStorageEntity.SourceSystem.IsDeleted = true;
                }

                // Claim rows are removed explicitly before their parent links, all within the one
                // save below.
                _context.SourceSystemStorageClaims.RemoveRange(sourceSystemStorageEntity.SourceSystemStorageClaims);
            }

            _context.SourceSystemStorages.RemoveRange(sourceSystemStorageEntities);

            entity.IsDeleted = true;

            await _context.SaveChangesAsync();
        }

        /// <inheritdoc />
        public async Task<bool> ExistsStorageAsync(int storageId, bool ignoreDeleted = true)
            => await _context.Storages
                .AsNoTracking()
                .AnyAsync(x => x.Id == storageId && (ignoreDeleted || !x.IsDeleted));

        /// <summary>
        /// Проверить, что существует хранилище с указанным id. В противном случае, вызывается исключение.
        /// </summary>
        /// <param name="storageId">Id хранилища.</param>
        /// <param name="ignoreDeleted">
        /// Если true, не учитывает как ошибку хранилища, у которых помечен признак на удаление.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// В репозитории не зарегистрировано хранилище.
        /// </exception>
        private async Task EnsureStorageExists(int storageId, bool ignoreDeleted = true)
        {
            if (!await ExistsStorageAsync(storageId, ignoreDeleted))
            {
                throw new InvalidOperationException($"Storage with identifier \"{storageId}\" does not exist.");
            }
        }

        /// <inheritdoc />
        public async Task DeleteSourceSystemAsync(int ssId, List<int>? stIds)
        {
            // The removals below and the save run inside this transaction, committed only at the
            // end.
            await using var transaction = await _context.Database.BeginTransactionAsync();
            var ss = GetNotDeletedSourceSystemAsync(ssId);
            if (ss is null)
            {
                return;
            }
            // Получение связей отвечающих storageIds, ssId

            if (stIds?.Count == 0 || ss.SourceSystemStorages.Select(s => s.StorageId).Inside(stIds))
            {
                DeleteSourceSystemCompletely(ss);
            }
            else
            {
                // This query runs against the database and selects only this system's links to the
                // listed storages; their claim rows are not removed here.
                var ssSts = _context.SourceSystemStorages.Where(s => stIds.Contains(s.StorageId) && ssId == s.SourceSystemId);

                _context.SourceSystemStorages.RemoveRange(ssSts);
            }

            await _context.SaveChangesAsync();
            await _context.Database.CommitTransactionAsync();
        }

        /// <inheritdoc />
        public Task<bool> ExistsNotDeletedSourceSystemAsync(int userId, List<int>? storageIds)
        {
            // Systems and links are loaded and then filtered in memory through IsFromAnyStorage; a
            // null storageIds drops the storage condition.
            return Task.FromResult(_context.SourceSystems
                .AsNoTracking()
                .Include(s => s.SourceSystemStorages)
                .AsEnumerable()
                .Any(s => s.Id == userId && !s.IsDeleted && (storageIds == null || IsFromAnyStorage(s, storageIds))));
        }

        /// <inheritdoc />
        public async Task<bool> ExistsNotDeletedUserInManageableAsync(
            int userId,
            List<int>? manageable,
            CancellationToken cancellationToken)
        {
            var query = _context.SourceSystems
                .AsNoTracking()
                .Include(x => x.SourceSystemStorages)
                .AsQueryable();

            // Unlike the in-memory checks, this storage filter is translated into the query; a
            // null list means no restriction, while an empty list matches no system and the result
            // is false.
            if (manageable is not null)
            {
                query = query.Where(x => x.SourceSystemStorages.Any(y => manageable.Contains(y.StorageId)));
            }

            return await query
                .AnyAsync(x => x.Id == userId && !x.IsDeleted, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<bool> ExistNotDeletedStoragesAsync(List<int> storageIds)
        {
            if (storageIds?.Count == 0)
            {
                return false;
            }

            // The check counts matching non-deleted rows and compares with the list length, so
            // duplicate ids fail it: [4, 4] with storage 4 present gives count 1, not 2, and
            // returns false.
            return (await _context.Storages.Where(s => storageIds.Contains(s.Id) && !s.IsDeleted).CountAsync() == storageIds.Count);
        }

        /// <inheritdoc />
        public async Task<bool> ExistsThumbprint(string? thumbprintRaw)
        {
            var thumbprint = thumbprintRaw?.ToString();
            // The non-short-circuit | awaits both queries every time; a match in either
            // source-system certificates or superusers returns true, and deleted superusers carry
            // the placeholder thumbprint so they do not match.
            return await
                _context.SourceSystemCertificates
                    .AsNoTracking()
                    .AnyAsync(c => c.Thumbprint == thumbprint)
                | await
                _context.Superusers
                    .AsNoTracking()
                    .AnyAsync(x => x.Thumbprint == thumbprint);
        }

       
        #region (*) Not Deleted...

        /// <summary>
        /// Returns an untranslated query so callers can add projection and execute it themselves.
        /// </summary>
        private IQueryable<StorageEntity> GetNotDeletedStoragesAsync()
            => _context.Storages.Where(s => !s.IsDeleted);

        /// <summary>
        /// Получить хранилище по идентифкатору.
        /// </summary>
        /// <param name="storageId">Идентификатор хранилища.</param>
        /// <returns>Хранилище</returns>
        private async Task<StorageEntity?> GetNotDeletedStorageAsync(int storageId)
            => await _context.Storages
                .Where(s => s.Id == storageId && !s.IsDeleted)
                .Include(s => s.SourceSystemStorages)
                .ThenInclude(s => s.SourceSystem)
                .ThenInclude(s => s.Certificate)
                .Include(s => s.SourceSystemStorages)
                .ThenInclude(s => s.SourceSystemStorageClaims)
                .ThenInclude(s => s.Claim)
                .FirstOrDefaultAsync();

        /// <summary>
        /// AsEnumerable moves the IsDeleted and storage filters into memory, so every source system
        /// with its links is read before filtering.
        /// </summary>
        private IEnumerable<SourceSystemEntity> GetNotDeletedSourceSystemsAsync(List<int>? storageIds = null)
            => _context.SourceSystems
            .Include(s => s.SourceSystemStorages)
            .AsEnumerable()
            .Where(s => !s.IsDeleted && (storageIds == null || IsFromAnyStorage(s, storageIds)));

        /// <summary>
        /// The row is tracked and carries its links, claims and certificate, which
        /// UpdateSourceSystemAsync and DeleteSourceSystemCompletely change directly; filtering
        /// happens in memory after all systems load.
        /// </summary>
        private SourceSystemEntity? GetNotDeletedSourceSystemAsync(int userId, List<int>? storageIds = null)
            => _context.SourceSystems
            .Include(s => s.SourceSystemStorages)
            .ThenInclude(s => s.SourceSystemStorageClaims)
            .ThenInclude(c => c.Claim)
            .Include(s => s.Certificate)
            .AsEnumerable()
            .FirstOrDefault(s => s.Id == userId && !s.IsDeleted && (storageIds == null || IsFromAnyStorage(s, storageIds)));

        /// <summary>
        /// Полное удаление ИС.
        /// </summary>
        /// <param name="userEntity">Информационная система.</param>
        private void DeleteSourceSystemCompletely(SourceSystemEntity userEntity)
        {
            // Выставляет признак удаленности у пользователя.
            userEntity.IsDeleted = true;

            // Relies on the caller having loaded Certificate and SourceSystemStorages through
            // Include; nothing is saved here, the caller's SaveChangesAsync writes these changes.
            var sourceSystemCertificateEntity = userEntity.Certificate;

            // Удаляем запись врамках таблицы.
            _context.SourceSystemCertificates.Remove(sourceSystemCertificateEntity);

            // Удаляем запись врамках таблицы.
            _context.SourceSystemStorages.RemoveRange(userEntity.SourceSystemStorages);
        }

        /// <summary>
        /// Проверяет, находится ли информационная система хотя бы в одном из перечислленных хранилищ.  
        /// </summary>
        private static bool IsFromAnyStorage(SourceSystemEntity userEntity, List<int> storageIds)
            => userEntity.SourceSystemStorages.Select(s => s.StorageId).Intersect(storageIds).Any();

        #endregion
    }
}
