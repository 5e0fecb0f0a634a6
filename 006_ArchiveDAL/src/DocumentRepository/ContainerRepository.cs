using System.Diagnostics;
using System.Linq.Expressions;
using System.Text;
using System.Text.Json;
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.BE.RequestModels;
using Archive.BE.Signature;
using Archive.DAL.Base;
using Archive.DAL.Base.Entitys;
using Archive.DAL.Common.Logging;
using Archive.DAL.Common.Models.Configuration;
using Archive.DAL.DocumentRepository.Logging;
using Archive.DAL.Extensions;
using Archive.DAL.Native.Oracle;
using Archive.DAL.Native.PostgreSql;
using Archive.Enums;
using Archive.Helpers;
using Archive.Logger.TimeTracer;
using Microsoft.EntityFrameworkCore;

namespace Archive.DAL.DocumentRepository;

/// <summary>
/// Each instance holds one context, so all methods share its change tracker, and a SaveChangesAsync
/// in one method also writes anything another method left tracked but unsaved.
/// </summary>
public class ContainerRepository : IContainerRepository
{
    /// <summary>
    /// Receives elapsed times of individual database calls; it is created from the factory with the
    /// class name.
    /// </summary>
    private readonly ITimeTracer _timeTracer;
    private readonly IContainerRepositoryLogger _logger;

    /// <summary>
    /// Protected so derived classes can query through the same context as the public methods.
    /// </summary>
    protected ArchiveDbContext _context;

    public ContainerRepository(
        ArchiveDbContext dbContext,
        ITimeTracerFactory timeTracerFactory,
        IContainerRepositoryLogger logger)
    {
        _context = dbContext;
        _timeTracer = timeTracerFactory.Create(nameof(ContainerRepository));
        _logger = logger;
    }

    /// <summary>
    /// Returns true as soon as one container references the storage; the predicate has no IsDeleted
    /// check, so soft-deleted containers count too.
    /// </summary>
    public async Task<bool> HasAnyContainers(
        int storageId,
        CancellationToken cancellationToken)
    {
        return await _context.Containers.AnyAsync(
            container => container.StorageId == storageId,
            cancellationToken);
    }

    public async Task AddContainerAsync(Container container)
    {
        _logger.BeginFunctionScope();
        _logger.DebugFunctionBegin();

        // ToEntity builds the container entity together with its Metadata collection, which is
        // also added explicitly below.
        ContainerEntity containerEntity = container.ToEntity();
        // If SaveChangesAsync throws, the transaction is disposed without commit and rolled back,
        // so neither the container nor its metadata rows remain.
        await using var tran = await _context.Database.BeginTransactionAsync();
        await _context.Containers.AddAsync(containerEntity);
        await _context.ContainerMetadatas.AddRangeAsync(containerEntity.Metadata);

        _logger.DebugSaveChangesBegin();
        await _context.SaveChangesAsync();
        // Commit happens only after the save succeeded; the save-end debug entry follows the
        // commit.
        await tran.CommitAsync();
        _logger.DebugSaveChangesEnd();

        _logger.DebugFunctionEnd();
    }

    /// <summary>
    /// Appends one history row and saves at once; since the context is shared, this save also
    /// writes any other pending tracked changes. A null newStatus is stored as null, otherwise as
    /// the enum cast to int.
    /// </summary>
    public async Task AddContainerHistoryAsync(
        Guid containerId,
        int? sourceSystemId,
        string action,
        string? actionDetails = null,
        DocumentEnums.ContainerStatus? newStatus = null)
    {
        var history = new DocumentHistoryEntity
        {
            DocumentId = containerId,
            SourceSystemId = sourceSystemId,
            Action = action,
            ActionDetails = actionDetails,
            NewStatus = newStatus != null
                ? (int)newStatus
                : null
        };
        await _context.History.AddAsync(history);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Loads the tracked container, changes its status and Modified stamp and adds a history row
    /// with a fixed action text; the single SaveChangesAsync writes both or neither. An unknown id
    /// throws InvalidOperationException before anything is modified.
    /// </summary>
    public async Task UpdateContainerStatusWithHistoryAsync(
        Guid containerId,
        DocumentEnums.ContainerStatus newStatus,
        string historyMessage = "")
    {
        var containerEntity = await _context.Containers.FirstOrDefaultAsync(d => d.Id == containerId);
        if (containerEntity == null)
        {
            throw new InvalidOperationException(
                $"Документ с идентификатором \"{containerId}\" не найден.");
        }

        containerEntity.Status = newStatus;
        containerEntity.Modified = DateTime.Now;

        // A blank historyMessage, including the default empty string, is stored as null;
        // SourceSystemId is null because no caller system is passed in.
        var history = new DocumentHistoryEntity
        {
            DocumentId = containerId,
            SourceSystemId = null,
            Action = "Изменён статус контейнера",
            ActionDetails = string.IsNullOrWhiteSpace(historyMessage) ? null : historyMessage,
            NewStatus = (int)newStatus
        };

        await _context.History.AddAsync(history);

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Same status change as UpdateContainerStatusWithHistoryAsync but without a history row; the
    /// lookup and the save are timed separately and reported under their own labels.
    /// </summary>
    public async Task UpdateContainerStatusAsync(
        Guid docId,
        DocumentEnums.ContainerStatus newStatus)
    {
        Stopwatch sw = Stopwatch.StartNew();
        var document = await _context.Containers.FirstOrDefaultAsync(d => d.Id == docId);

        // The exception is thrown before the lookup time is logged, so a failed lookup leaves no
        // timing entry.
        if (document == null)
        {
            throw new InvalidOperationException(
                $"Документ с идентификатором \"{docId}\" не найден.");
        }

        sw.Stop();
        _timeTracer.Log("_dbContext.Containers.FirstOrDefaultAsync", sw.Elapsed);

        document.Status = newStatus;
        document.Modified = DateTime.Now;

        // Restart resets the elapsed time so the second entry covers only the save.
        sw.Restart();
        await _context.SaveChangesAsync();
        sw.Stop();
        _timeTracer.Log("_dbContext.SaveChangesAsync", sw.Elapsed);
    }

    /// <summary>
    /// Applies a partial update: each field is applied only when it carries a value that differs
    /// from the stored one, each applied change appends a sentence to changesStatus, and one
    /// history row with the joined text is saved with the changes. Validation failures throw
    /// InvalidOperationException before SaveChangesAsync runs.
    /// </summary>
    public async Task UpdateContainerAsync(
        Container containerChanges,
        int? ssId)
    {
        using var scope = _logger.BeginFunctionScope();
        _logger.DebugFunctionBegin();

        bool hasChanges = false;
        StringBuilder changesStatus = new();

        _logger.DebugFindBegin(
            nameof(ContainerEntity),
            "Id",
            containerChanges.Id.ToString());

        // Signatures are included because a new signature update date is checked against and
        // written to each of them.
        var docInfo = await _context.Containers
            .Include(d => d.Signatures)
            .FirstOrDefaultAsync(d => d.Id == containerChanges.Id);
        
        if (docInfo == null)
        {
            _logger.ErrorEntityNotFound("Id", containerChanges.Id.ToString());
            throw new InvalidOperationException(
                $"Документ с идентификатором \"{containerChanges.Id}\" не существует " +
                $"или не доступен.");
        }

        _logger.DebugFindEnd(nameof(ContainerEntity), "Id", containerChanges.Id.ToString());

        // A null, empty or whitespace name means leave unchanged, so the name cannot be cleared
        // through this method.
        if (!string.IsNullOrWhiteSpace(containerChanges.Name)
            && docInfo.DocumentName != containerChanges.Name)
        {
            hasChanges = true;
            changesStatus.Append($"Имя документа: \"{docInfo.DocumentName}\" " +
                                 $"-> \"{containerChanges.Name}\". ");
            docInfo.DocumentName = containerChanges.Name;
        }

        // Null means leave unchanged, while an empty string clears the value: stored "A" and
        // incoming "" differ, so history records "A" -> "" and the column becomes null.
        if (containerChanges.StructureName != null
            && docInfo.StructureName != containerChanges.StructureName)
        {
            hasChanges = true;
            changesStatus.Append($"Структурное подразделение: \"{docInfo.StructureName}\" " +
                                 $"-> \"{containerChanges.StructureName}\". ");
            docInfo.StructureName = containerChanges.StructureName != "" 
                ? containerChanges.StructureName
                : null;
        }

        // NotSet keeps the stored save type.
        if (containerChanges.SaveType != DocumentEnums.ContainerSaveType.NotSet
            && docInfo.SaveType != containerChanges.SaveType)
        {
            // Switching to InformationSystem needs an archive-until date later than now; a missing
            // date or one from yesterday throws before anything is saved.
            if (containerChanges.SaveType == DocumentEnums.ContainerSaveType.InformationSystem
                && (containerChanges.ArchiveUntilDate == null
                    || containerChanges.ArchiveUntilDate < DateTime.Now))
            {
                throw new InvalidOperationException(
                    $"Указан тип хранения \"{containerChanges.SaveType.GetDescription()}\", " +
                    $"но дата окончания хранения \"{containerChanges.ArchiveUntilDate}\" не " +
                    $"передана или меньше текущей даты {DateTime.Now}.");
            }

            hasChanges = true;
            changesStatus.Append($"Тип хранения: \"{docInfo.SaveType.GetDescription()}\" " +
                                 $"-> \"{containerChanges.SaveType.GetDescription()}\". ");
            docInfo.SaveType = containerChanges.SaveType;
        }

        // Tested against docInfo.SaveType after the block above, so a date is accepted both for
        // containers already of type InformationSystem and for ones switched to it in this call;
        // for other types a supplied date is ignored. A supplied date is written and logged even
        // when it equals the stored one.
        if (docInfo.SaveType == DocumentEnums.ContainerSaveType.InformationSystem
            && containerChanges.ArchiveUntilDate != null)
        {
            if (containerChanges.ArchiveUntilDate < DateTime.Now)
            {
                throw new InvalidOperationException(
                    $"Дата окончания хранения \"{containerChanges.ArchiveUntilDate}\" " +
                    $"меньше текущей даты {DateTime.Now}.");
            }

            hasChanges = true;
            changesStatus.Append($"Новая дата окончания архивного хранения: \"{containerChanges.ArchiveUntilDate}\". ");
            docInfo.ArchiveUntil = containerChanges.ArchiveUntilDate;
        }

        // DateTime.MinValue means no signature update date was supplied.
        if (containerChanges.SignatureUpdateDate != DateTime.MinValue)
        {
            foreach (var sign in docInfo.Signatures)
            {
                // The new date may not be later than any signature's current UpdateDate nor
                // earlier than now: with signatures due in 10 and 20 days, a date 8 days ahead
                // passes, 15 days ahead fails at the 10-day signature, and a past date fails at
                // once. With no signatures the loop does not run, yet the change is still recorded
                // in history.
                if (sign.UpdateDate < containerChanges.SignatureUpdateDate
                    || containerChanges.SignatureUpdateDate < DateTime.Now)
                {
                    throw new InvalidOperationException(
                        $"Дата следующего обновления подписи \"{containerChanges.SignatureUpdateDate}\" " +
                        $"превосходит значение обновления одной из подписей документа " +
                        $"\"{sign.UpdateDate}\" или меньше текущей даты \"{DateTime.Now}\".");
                }

                sign.UpdateDate = containerChanges.SignatureUpdateDate;
            }

            hasChanges = true;
            changesStatus.Append($"Новая дата обновления подписи: \"{containerChanges.SignatureUpdateDate}\". ");
        }

        // Nothing differed, so the method returns without touching Modified or writing history;
        // the function-end debug entry is not logged on this path.
        if (!hasChanges)
        {
            return;
        }

        docInfo.Modified = DateTime.Now;
        // TrimEnd drops the trailing space left by the last appended sentence.
        var statusStr = changesStatus.ToString().TrimEnd();

        var history = new DocumentHistoryEntity
        {
            DocumentId = containerChanges.Id,
            SourceSystemId = ssId,
            Action = "Изменение метаданных контейнера",
            ActionDetails = statusStr,
            NewStatus = null
        };

        _logger.InformationContainerChanged(docInfo.Id.ToString(), statusStr);
        
        // The history row and all field changes on the tracked docInfo are written by the single
        // save below.
        _context.History.Add(history);

        await _context.SaveChangesAsync();

        _logger.DebugFunctionEnd();
    }

    /// <summary>
    /// Pairs signatures by position: element i of the container's Signatures takes the Raw value
    /// and expiration date of newSignatures[i], so newSignatures must hold at least as many items,
    /// in the same order as the stored collection. The issuer CN is replaced only when the new one
    /// is non-null, and extra items in newSignatures are ignored.
    /// </summary>
    public async Task UpdateSignaturesAsync(
        Guid documentId,
        List<Signature> newSignatures)
    {
        var document = await _context.Containers
            .Include(s => s.Signatures)
            .FirstOrDefaultAsync(x => x.Id == documentId);

        document!.Modified = DateTime.Now;

        for (int i = 0; i < document.Signatures.Count; i++)
        {
            document.Signatures[i].DocumentSign = newSignatures[i].Raw;
            document.Signatures[i].UpdateDate = newSignatures[i].ExpirationDate;
            if (newSignatures[i].SignerCertificateIssuerCn != null)
            {
                document.Signatures[i].SignerCertificateIssuerCn = newSignatures[i].SignerCertificateIssuerCn;
            }
        }

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Counts containers whose status is InProcess, Restricted or Reset. A null storageIds counts
    /// across all storages, while an empty list matches no storage and returns 0.
    /// </summary>
    public async Task<int> CountPending(
        List<int>? storageIds = null)
    {
        return storageIds != null 
            ? await _context.Containers.CountAsync(x =>
                (x.Status == DocumentEnums.ContainerStatus.InProcess ||
                x.Status == DocumentEnums.ContainerStatus.Restricted ||
                x.Status == DocumentEnums.ContainerStatus.Reset) &&
                    storageIds.Contains(x.StorageId))
            : await _context.Containers.CountAsync(x =>
                x.Status == DocumentEnums.ContainerStatus.InProcess ||
                x.Status == DocumentEnums.ContainerStatus.Restricted ||
                x.Status == DocumentEnums.ContainerStatus.Reset);
    }

    /// <summary>
    /// Builds a filtered, newest-first page of containers as a deferred query, so nothing runs
    /// until the returned sequence is enumerated, which has to happen while this context is alive.
    /// The filter chain is the same as in CountContainersAsync, which gives the total across pages.
    /// </summary>
    public Task<IEnumerable<ContainerQuickLook>> GetDocumentsAsync(
        ContainerSearch req)
    {
        // Captured once so every row is compared against the same instant.
        var now = DateTime.Now;
        var docs = _context.Containers
            .AsNoTracking()
            .OrderByDescending(x => x.Created);

        // Name matching is a case-insensitive substring test done by lowering both sides. The
        // IsArchived filter counts a container as archived when it is InformationStorage, or when
        // it is not an InformationSystem container whose ArchiveUntil has passed; an
        // InformationSystem container expiring yesterday matches IsArchived=false, one expiring
        // tomorrow matches IsArchived=true.
        var filters = req.Filters;
        // Each Where passes when its filter value is unset (null or blank), so a Filters object
        // with nothing set returns every container.
        var filteredDocs = filters == null
            ? docs
            : docs
                .Where(x =>
                    !filters.Status.HasValue || x.Status == filters.Status)
                .Where(x =>
                    filters.StorageIds == null || filters.StorageIds.Contains(x.StorageId))
                .Where(x =>
                    !filters.SourceSystemId.HasValue || x.SourceSystemId == filters.SourceSystemId)
                .Where(x =>
                    string.IsNullOrWhiteSpace(filters.Name) ||
                    x.DocumentName.ToLower().Contains(filters.Name.ToLower()))
                .Where(x =>
                    !filters.IsArchived.HasValue ||
                    filters.IsArchived.Value == 
                        (!(x.SaveType == DocumentEnums.ContainerSaveType.InformationSystem &&
                           x.ArchiveUntil < now) ||
                         x.SaveType == DocumentEnums.ContainerSaveType.InformationStorage));

        // Pages are 1-based: PageSize 20 and PageNumber 3 skip 40 rows and take rows 41 to 60,
        // while PageNumber 1 skips nothing.
        var pagedContainers = filteredDocs
            .Skip(req.PageSize * (req.PageNumber - 1))
            .Take(req.PageSize);

        // IsArchived is a C# method, so EF Core evaluates it on the client for each returned row
        // in this final projection, with the same captured now.
        var pagedContainersWithDetails = pagedContainers
            .Select(x => new ContainerQuickLook
            {
                Id = x.Id,
                Status = x.Status,
                Name = x.DocumentName,
                IsArchived = IsArchived(x, now)
            });

        return Task.FromResult(pagedContainersWithDetails.AsEnumerable());
    }

    /// <summary>
    /// Uses the same filters as the paged search but no paging; the ordering has no effect on the
    /// count.
    /// </summary>
    public async Task<long> CountContainersAsync(
        ContainerSearch request)
    {
        var now = DateTime.Now;
        var containers = _context.Containers
            .AsNoTracking()
            .OrderByDescending(x => x.Created);

        var filters = request.Filters;
        var filteredContainers = filters == null
            ? containers
            : containers
                .Where(x =>
                    !filters.Status.HasValue || x.Status == filters.Status)
                .Where(x =>
                    filters.StorageIds == null || filters.StorageIds.Contains(x.StorageId))
                .Where(x =>
                    !filters.SourceSystemId.HasValue || x.SourceSystemId == filters.SourceSystemId)
                .Where(x =>
                    string.IsNullOrWhiteSpace(filters.Name) ||
                    x.DocumentName.ToLower().Contains(filters.Name.ToLower()))
                .Where(x =>
                    !filters.IsArchived.HasValue ||
                    filters.IsArchived.Value == 
                        (!(x.SaveType == DocumentEnums.ContainerSaveType.InformationSystem &&
                           x.ArchiveUntil < now) ||
                         x.SaveType == DocumentEnums.ContainerSaveType.InformationStorage));

        long totalCount = await filteredContainers.CountAsync();
        return totalCount;
    }

    public Task<IEnumerable<Signature>> GetSignaturesAsync(Guid id)
    {
        var signatures = _context.Signs
            .AsNoTracking()
            .Where(d => d.DocumentId == id)
            .Select(x => x.ToDomainObject());

        return Task.FromResult(signatures.AsEnumerable());
    }

    /// <summary>
    /// Deferred query of a container's history rows, newest first by Id, mapped to
    /// ContainerHistoryItem when the caller enumerates it.
    /// </summary>
    public Task<IEnumerable<ContainerHistoryItem>> GetDocumentHistoryAsync(Guid id)
    {
        var history = _context.History
            .Include(d => d.SourceSystem)
            .Where(d => d.DocumentId == id)
            .OrderByDescending(d => d.Id)
            .Select(d => d.ToDomainObject());

        return Task.FromResult(history.AsEnumerable());
    }

    /// <summary>
    /// Reads the status of one container without tracking; the id is expected to exist.
    /// </summary>
    public async Task<DocumentEnums.ContainerStatus> GetContainerStatusAsync(
        Guid id)
    {
        var container = await _context.Containers
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == id);

        return container!.Status;
    }

    /// <summary>
    /// FirstAsync throws InvalidOperationException when no container has the id; Signatures are
    /// included so the result holds one entry per signature.
    /// </summary>
    public async Task<ContainerStatusExt> GetContainerStatusAsync(
        Guid id,
        CancellationToken cancellationToken)
    {
        var container = await _context.Containers
            .AsNoTracking()
            .Include(x => x.Signatures)
            .FirstAsync(x => x.Id == id, cancellationToken);

        // Signatures keep no status of their own, so each one carries its container's status.
        return new ContainerStatusExt
        {
            ContainerStatus = container.Status,
            SignatureStatuses = container.Signatures
                .Select(s => new SignatureStatusExt { SignatureId = s.Id, SignatureStatus = container.Status })
                .ToList()
        };
    }

    /// <summary>
    /// Finds the container that owns a signature, with signatures, source system, storage and
    /// metadata loaded, and returns null when no container holds it. Deleted containers are not
    /// filtered out here.
    /// </summary>
    public async Task<Container?> GetContainerBySignatureIdOrDefaultAsync(
        long signatureId,
        CancellationToken cancellationToken)
    {
        var document = await _context.Containers
            .AsNoTracking()
            .Include(d => d.Signatures)
            .Include(d => d.SourceSystem)
            .Include(d => d.Storage)
            .Include(d => d.Metadata)
            .FirstOrDefaultAsync(d => d.Signatures.Any(s => s.Id == signatureId), cancellationToken);

        var container = document?.ToDomainObject();
        if (container != null)
        {
            // Hashes is filled from every signature of the container, in load order, not only from
            // the signature that was searched for.
            container.Hashes = document!.Signatures.Select(s => s.DocumentHash).ToList();
        }

        return container;
    }

    /// <summary>
    /// The cast to Guid? makes an unknown signature, or one whose container is deleted, return null
    /// instead of Guid.Empty.
    /// </summary>
    public async Task<Guid?> GetContainerIdBySignatureIdOrDefaultAsync(
        long signatureId,
        CancellationToken cancellationToken)
    {
        return await _context.Signs
            .AsNoTracking()
            .Where(s => s.Id == signatureId && !s.Document.IsDeleted)
            .Select(s => (Guid?)s.DocumentId)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Both lookups use FirstAsync, so a missing container or a signature belonging to another
    /// container throws InvalidOperationException before anything changes; the signature row is
    /// removed, not flagged.
    /// </summary>
    public async Task RemoveSignatureFromContainerAsync(
        Guid containerId,
        long signatureId,
        int? sourceSystemId)
    {
        var signature = await _context.Signs.FirstAsync(s => s.Id == signatureId && s.DocumentId == containerId);
        var container = await _context.Containers.FirstAsync(d => d.Id == containerId);

        container.Modified = DateTime.Now;
        _context.Signs.Remove(signature);

        // The removal and its history row are written in one save.
        await _context.History.AddAsync(new DocumentHistoryEntity
        {
            DocumentId = containerId,
            SourceSystemId = sourceSystemId,
            Action = "Подпись удалена",
            ActionDetails = $"Удалена подпись с идентификатором {signatureId}."
        });

        await _context.SaveChangesAsync();
    }
    
    /// <summary>
    /// Returns the container's SourceSystemId; FirstAsync throws InvalidOperationException for an
    /// unknown id, and deleted containers are found too.
    /// </summary>
    public async Task<int> GetCreatorIdAsync(
        Guid containerId,
        CancellationToken cancellationToken)
    {
        var container = await _context.Containers
            .AsNoTracking()
            .FirstAsync(x => x.Id == containerId,
                cancellationToken);

        return container.SourceSystemId;
    }

    /// <summary>
    /// Loads the same navigations as GetContainerBySignatureIdOrDefaultAsync but leaves Hashes
    /// unset; returns null for an unknown id, deleted or not.
    /// </summary>
    public async Task<Container?> GetContainerOrDefaultAsync(
        Guid containerId)
    {
        var document = await _context.Containers
            .AsNoTracking()
            .Include(d => d.Signatures)
            .Include(d => d.SourceSystem)
            .Include(d => d.Storage)
            .Include(d => d.Metadata)
            .FirstOrDefaultAsync(d => d.Id == containerId);

        return document?.ToDomainObject();
    }

    /// <summary>
    /// Returns one Container per signature whose DocumentHash equals the given bytes, so a
    /// container with two matching signatures appears twice. Only Id, source system id, storage id,
    /// status, name and the archived flag are filled, and IsArchived is evaluated on the client
    /// with the current local time.
    /// </summary>
    public async Task<IEnumerable<Container>> GetDocumentsAsync(byte[] hash)
    {
        var documents = await _context.Signs
            .Include(d => d.Document)
            .Where(d => d.DocumentHash == hash)
            .Select(d => new 
            {
                 d.DocumentId,
                 d.Document.SourceSystemId,
                 d.Document.StorageId,
                 d.Document.Status,
                 d.Document.DocumentName,
                 IsArchived = IsArchived(d.Document, DateTime.Now)
            })
            .Select(c => new Container
            {
                Id = c.DocumentId,
                SourceSystem = new SourceSystemQuickLook
                {
                    Id = c.SourceSystemId
                },
                Storage = new StorageQuickLook
                {
                    Id = c.StorageId,
                },
                Status = c.Status,
                Name = c.DocumentName,
                IsArchived = c.IsArchived
            })
            .ToListAsync();

        return documents;
    }

    /// <summary>
    /// Null when the container is unknown; the SourceSystem include is needed because the
    /// navigation is not loaded otherwise.
    /// </summary>
    public async Task<string?> GetNotificationAddressAsync(
        Guid documentId)
    {
        var document = await _context.Containers
            .AsNoTracking()
            .Include(d => d.SourceSystem)
            .FirstOrDefaultAsync(d => d.Id == documentId);

        return document?.SourceSystem.NotificationAddress;
    }
    
    /// <summary>
    /// With ignoreDeleted true, the default, a soft-deleted container counts as missing and yields
    /// null; with false it is found and its storage id returned.
    /// </summary>
    public async Task<int?> StorageIdOrDefaultAsync(
        Guid docId,
        bool ignoreDeleted = true)
    {
        var cont = await _context.Containers.FirstOrDefaultAsync(d =>
            d.Id == docId &&
            (!ignoreDeleted || !d.IsDeleted));

        return cont?.StorageId;
    }

    /// <summary>
    /// Same deleted-container rule as StorageIdOrDefaultAsync; Storage is included so it can be
    /// turned into a quick look.
    /// </summary>
    public async Task<StorageQuickLook?> GetStorageQuickLookOrDefaultAsync(
        Guid containerId,
        bool ignoreDeleted = true)
    {
        var container = await _context.Containers
            .AsNoTracking()
            .Include(x => x.Storage)
            .FirstOrDefaultAsync(x => x.Id == containerId && (!ignoreDeleted || !x.IsDeleted));

        return container?.Storage.ToDomainObjectQuickLook();
    }

    /// <summary>
    /// Returns the same value as GetCreatorIdAsync, but an unknown id throws
    /// InvalidOperationException with a message naming the id.
    /// </summary>
    public async Task<int> GetUserIdAsync(Guid containerId)
    {
        var container = await _context.Containers
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == containerId);

        if (container == null)
        {
            throw new InvalidOperationException(
                $"Не найден контейнер с идентификатором {containerId}.");
        }

        return container.SourceSystemId;
    }
    
    /// <summary>
    /// Exact match on container id and key; the result and the elapsed milliseconds go to the debug
    /// end entry.
    /// </summary>
    public async Task<bool> ExistsMetadataAsync(Guid containerId, string key)
    {
        _logger.BeginFunctionScope();
        _logger.DebugFunctionBegin();
        Stopwatch sw = Stopwatch.StartNew();
        
        _logger.DebugParameterReceived(nameof(containerId), containerId);
        _logger.DebugParameterReceived(nameof(key), key);
            
        bool result = await _context.ContainerMetadatas
            .AsNoTracking()
            .AnyAsync(x => x.ContainerId == containerId && x.Key == key);
        
        _logger.DebugFunctionEnd(nameof(ExistsMetadataAsync), result, sw.ElapsedMilliseconds);
        return result;
    }

    /// <summary>
    /// Checks run in order: container exists, key exists for it, value is not blank; each failure
    /// throws ArgumentException through the Ensure helpers before any entity is changed.
    /// </summary>
    public async Task UpdateMetadataAsync(string key, string value, Guid containerId)
    {
        _logger.BeginFunctionScope();
        _logger.DebugFunctionBegin();
        Stopwatch sw = Stopwatch.StartNew();

        await EnsureContainerExistsAsync(containerId);
        await EnsureMetadataExistsAsync(containerId, key);
        EnsureNotEmpty(nameof(value), value);
        
        // FindAsync yields a tracked instance, so the Modified change is saved together with the
        // new value.
        var container = await _context.Containers.FindAsync(containerId);
        container!.Modified = DateTime.Now;
        // Loaded with tracking so the Value assignment is picked up by SaveChangesAsync.
        var entity = await _context.ContainerMetadatas.FirstAsync(x => x.ContainerId == containerId && x.Key == key);
        entity.Value = value;
        
        _logger.DebugSaveChangesBegin();
        await _context.SaveChangesAsync();
        _logger.DebugSaveChangesEnd();
        
        _logger.DebugFunctionEnd(nameof(UpdateMetadataAsync), sw.ElapsedMilliseconds);
    }
    
    public async Task DeleteMetadataAsync(string key, Guid containerId)
    {
        _logger.BeginFunctionScope();
        _logger.DebugFunctionBegin();
        Stopwatch sw = Stopwatch.StartNew();

        await EnsureContainerExistsAsync(containerId);
        await EnsureMetadataExistsAsync(containerId, key);
        
        var container = await _context.Containers.FindAsync(containerId);
        container!.Modified = DateTime.Now;
        // Loaded without tracking; Remove attaches the entity and marks it Deleted, which is
        // enough because only its key is needed to delete the row.
        var entity = await _context.ContainerMetadatas.AsNoTracking().FirstAsync(x => x.ContainerId == containerId && x.Key == key);
        _context.Remove(entity);
        
        _logger.DebugSaveChangesBegin();
        await _context.SaveChangesAsync();
        _logger.DebugSaveChangesEnd();
        
        _logger.DebugFunctionEnd(nameof(DeleteMetadataAsync), sw.ElapsedMilliseconds);
    }
    
    /// <summary>
    /// Single-entry form of AddMetadataBulkAsync, so it passes through the same checks and logging.
    /// </summary>
    public async Task AddMetadataAsync(string key, string value, Guid containerId)
    {
        await AddMetadataBulkAsync(new Dictionary<string, string> { { key, value } }, containerId);
    }

    /// <summary>
    /// The container check runs before the entry check, so an unknown container is reported first
    /// even when entries are blank. An empty dictionary passes validation and only updates
    /// Modified.
    /// </summary>
    public async Task AddMetadataBulkAsync(Dictionary<string, string> metadatas, Guid containerId)
    {
        _logger.BeginFunctionScope();
        _logger.DebugFunctionBegin();
        Stopwatch sw = Stopwatch.StartNew();
        
        _logger.DebugParameterReceived(nameof(metadatas), JsonSerializer.Serialize(metadatas));
        _logger.DebugParameterReceived(nameof(containerId), containerId);
        
        await EnsureContainerExistsAsync(containerId);
        EnsureDictionaryNotEmpty(nameof(metadatas), metadatas);
        
        var container = await _context.Containers.FindAsync(containerId);
        container!.Modified = DateTime.Now;
        // ToMetadataEntity builds one row per pair for this container; the rows and the Modified
        // change are saved in one call.
        await _context.ContainerMetadatas.AddRangeAsync(metadatas.ToMetadataEntity(containerId));
        
        _logger.DebugSaveChangesBegin();
        await _context.SaveChangesAsync();
        _logger.DebugSaveChangesEnd();
        
        _logger.DebugFunctionEnd(nameof(AddMetadataBulkAsync), sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Finds containers having an exact key/value pair and returns each one with all of its
    /// metadata.
    /// </summary>
    public async Task<List<ContainerMetadataView>> GetByMetadataAsync(string key, string value)
    {
        _logger.BeginFunctionScope();
        _logger.DebugFunctionBegin();
        Stopwatch sw = Stopwatch.StartNew();

        EnsureNotEmpty(nameof(key), key);
        EnsureNotEmpty(nameof(value), value);
        
        // This query is not executed on its own; it is composed into the next query as a subquery
        // through Contains, so there is a single database round trip.
        var containerIds = _context.ContainerMetadatas
            .AsNoTracking()
            .Include(x => x.Container)
            .Where(x => x.Key == key && x.Value == value)
            .Select(x => x.Container.Id);
        
        // ToListAsync materializes the containers first so ToMetadataView runs in memory.
        var result = (await _context.Containers
            .AsNoTracking()
            .Include(x => x.Metadata)
            .Where(x => containerIds.Contains(x.Id))
            .ToListAsync())
            .Select(x => x.ToMetadataView()).ToList();
        
        _logger.DebugFunctionEnd(nameof(GetByMetadataAsync), sw.ElapsedMilliseconds);
        return result;
    }

    /// <summary>
    /// Checks every pair for a non-blank key and value; the first bad pair throws ArgumentException
    /// naming paramName. An empty dictionary has no pairs and passes.
    /// </summary>
    private void EnsureDictionaryNotEmpty(
        string paramName,
        Dictionary<string, string> paramValue)
    {
        EnsureValidForEach(
            paramName: paramName,
            paramValues: paramValue.ToList(),
            predicates: new()
            {
                {
                    x => !string.IsNullOrWhiteSpace(x.Key) 
                        && !string.IsNullOrWhiteSpace(x.Value),
                    "Dictionary key and value cannot be empty."
                }
            });
    }

    /// <summary>
    /// Rejects null, empty or whitespace strings with ArgumentException.
    /// </summary>
    private void EnsureNotEmpty(
        string paramName,
        string paramValue)
    {
        EnsureValid(
            paramName: paramName,
            paramValue: paramValue,
            predicates: new()
            {
                {
                    x => !string.IsNullOrWhiteSpace(x),
                    "Value cannot be empty."
                }
            });
    }
    
    /// <summary>
    /// Passes when a metadata row with this exact key exists for the container; the tuple's
    /// ToString is what gets logged.
    /// </summary>
    private async Task EnsureMetadataExistsAsync(Guid containerId, string key)
    {
        await EnsureValidAsync(
            paramName: "(containerId, key)",
            paramValue: (containerId, key),
            predicates: new()
            {
                {
                    async x => await _context.ContainerMetadatas
                        .AsNoTracking()
                        .AnyAsync(y => y.ContainerId == x.containerId && y.Key == x.key),
                    "Container not found."
                }
            });
    }
    
    /// <summary>
    /// Passes when any container has this id, deleted or not.
    /// </summary>
    private async Task EnsureContainerExistsAsync(Guid containerId)
    {
        await EnsureValidAsync(
            paramName: nameof(containerId),
            paramValue: containerId,
            predicates: new()
            {
                {
                    async x => await _context.Containers.AsNoTracking().AnyAsync(y => y.Id == x),
                    "Container not found."
                }
            });
    }
    
    /// <summary>
    /// Runs the predicates in dictionary order and, at the first false result, logs and throws an
    /// ArgumentException carrying that predicate's message; otherwise a check-end entry is logged.
    /// paramValueString replaces the logged text when given, else the value's ToString is used.
    /// </summary>
    private void EnsureValid<T>(
        string paramName,
        T paramValue,
        Dictionary<Func<T, bool>, string> predicates,
        string? paramValueString = null)
    {
        paramValueString = string.IsNullOrWhiteSpace(paramValueString)
            ? paramValue?.ToString()
            : paramValueString;
        _logger.DebugParameterCheckBegin(paramName, paramValueString);
        foreach (var (predicate, message) in predicates)
        {
            if (!predicate(paramValue))
            {
                var ex = new ArgumentException(message, paramName);
                _logger.ErrorParameterFormat(ex, paramName, paramValueString, message);
                throw ex;
            }
        }
        _logger.DebugParameterCheckEnd(paramName, paramValueString);
    }
    
    /// <summary>
    /// Applies every predicate to each element in list order; the whole list is JSON-serialized for
    /// logging unless paramValuesString is given, and the error entry carries that whole-list text
    /// rather than the failing element.
    /// </summary>
    private void EnsureValidForEach<T>(
        string paramName,
        IReadOnlyList<T> paramValues,
        Dictionary<Func<T, bool>, string> predicates,
        string? paramValuesString = null)
    {
        paramValuesString = string.IsNullOrWhiteSpace(paramValuesString)
            ? JsonSerializer.Serialize(paramValues)
            : paramValuesString;
        _logger.DebugParameterCollectionCheckBegin(paramName, paramValuesString);
        
        for (int i = 0; i < paramValues.Count; i++)
        {
            _logger.DebugParameterCollectionElementCheckBegin(paramName, i, paramValues[i].ToString());
            foreach (var (predicate, message) in predicates)
            {
                if (!predicate(paramValues[i]))
                {
                    var ex = new ArgumentException(message, paramName);
                    _logger.ErrorParameterFormat(ex, paramName, paramValuesString, message);
                    throw ex;
                }
            }
        }
        
        _logger.DebugParameterCheckEnd(paramName, paramValuesString);
    }
    
    /// <summary>
    /// Async counterpart of EnsureValid: predicates are awaited one after another, so a later
    /// database check does not run once an earlier one has failed.
    /// </summary>
    private async Task EnsureValidAsync<T>(
        string paramName,
        T paramValue,
        Dictionary<Func<T, Task<bool>>, string> predicates,
        string? paramValueString = null)
    {
        paramValueString = string.IsNullOrWhiteSpace(paramValueString)
            ? paramValue?.ToString()
            : paramValueString;
        _logger.DebugParameterCheckBegin(paramName, paramValueString);
        
        foreach (var (predicate, message) in predicates)
        {
            if (!await predicate(paramValue))
            {
                var ex = new ArgumentException(message, paramName);
                _logger.ErrorParameterFormat(ex, paramName, paramValueString, message);
                throw ex;
            }
        }
        
        _logger.DebugParameterCheckEnd(paramName, paramValueString);
    }

    /// <summary>
    /// Soft-deletes a container: the row stays with IsDeleted set and status ToBeDeleted, its
    /// signatures are removed, and a history entry is added, all in one save. FirstAsync throws
    /// InvalidOperationException when the container is missing or already deleted, so deleting the
    /// same id twice fails.
    /// </summary>
    public async Task DeleteContainerAsync(Guid containerId, int? userId)
    {
        var newStatus = DocumentEnums.ContainerStatus.ToBeDeleted;
        var document = await _context.Containers
            .Include(d => d.Signatures)
            .FirstAsync(d => d.Id == containerId && !d.IsDeleted);

        document.IsDeleted = true;
        document.Status = newStatus;
        document.Modified = DateTime.Now;
        _context.Signs.RemoveRange(document.Signatures);

        var history = new DocumentHistoryEntity
        {
            DocumentId = containerId,
            SourceSystemId = userId,
            Action = "Контейнер удалён",
            ActionDate = DateTime.Now,
            NewStatus = (int)newStatus
        };

        await _context.History.AddAsync(history);

        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// A null ssId or stIds turns that filter off; an empty stIds matches nothing.
    /// </summary>
    public async Task<bool> ExistsNotDeletedDocumentAsync(Guid id, int? ssId = default, List<int>? stIds = null)
    {
        return await _context.Containers.AnyAsync(d =>
            d.Id == id &&
            !d.IsDeleted &&
            (ssId == null || d.SourceSystemId == ssId) &&
            (stIds == null || stIds.Contains(d.StorageId)));
    }
    
    /// <summary>
    /// Delegates to the provider's GetUpdatedStatusDocs with both statuses cast to int and the
    /// batch size; providers other than PostgreSQL and Oracle throw InvalidOperationException.
    /// </summary>
    public IEnumerable<Guid> ReserveDocumentsAndGetIds(
        DocumentEnums.ContainerStatus oldStatus,
        DocumentEnums.ContainerStatus newStatus,
        int numberOfDocuments)
    {
        return _context.DatabaseProvider switch
        {
            DatabaseProvider.PostgreSql =>
                PostgreSqlStoredProcedures.GetUpdatedStatusDocs(
                    _context,
                    (int)oldStatus,
                    (int)newStatus,
                    numberOfDocuments),
            DatabaseProvider.Oracle =>
                OracleStoredProcedures.GetUpdatedStatusDocs(
                    _context,
                    (int)oldStatus,
                    (int)newStatus,
                    numberOfDocuments),
            _ => throw new InvalidOperationException($"Недопустимый провайдер баз данных: {_context.DatabaseProvider}.")
        };
    }
    
    /// <summary>
    /// On PostgreSQL and Oracle the work is done by the provider's MarkContainers routine with the
    /// statuses, batch size, now and threshold; any other provider takes the LINQ path in the
    /// default branch.
    /// </summary>
    public async Task CheckStatusAsync(
        int daysWindow,
        int numberOfDocuments,
        DocumentEnums.ContainerStatus oldStatus,
        DocumentEnums.ContainerStatus newStatus)
    {
        _logger.BeginFunctionScope();
        _logger.DebugFunctionBegin();
        Stopwatch sw = Stopwatch.StartNew();
        
        DateTime now = DateTime.Now;
        _logger.DebugParameterReceived(nameof(now), now.ToString());
        // threshold lies daysWindow days ahead, so 30 gives now plus 30 days; a negative value
        // puts it in the past.
        DateTime threshold = DateTime.Now + TimeSpan.FromDays(daysWindow);
        _logger.DebugParameterReceived(nameof(threshold), threshold.ToString());
        
        switch (_context.DatabaseProvider)
        {
            case DatabaseProvider.PostgreSql:
                _logger.DebugGenericMessage("Using PostgreSQL stored function mark_containers().");
                PostgreSqlStoredProcedures.MarkContainers(
                    _context,
                    (int)oldStatus,
                    (int)newStatus,
                    numberOfDocuments,
                    now,
                    threshold);
                break;
            case DatabaseProvider.Oracle:
                _logger.DebugGenericMessage("Using Oracle stored function MARK_CONTAINERS()");
                OracleStoredProcedures.MarkContainers(
                    _context,
                    (int)oldStatus,
                    (int)newStatus,
                    numberOfDocuments,
                    now,
                    threshold);
                break;
            default:
                // Picks the oldest-created containers in oldStatus that have at least one
                // signature with a set UpdateDate (above MinValue) before threshold, provided the
                // container is InformationStorage or its ArchiveUntil is still ahead; at most
                // numberOfDocuments ids are taken. With daysWindow 30, a signature due in 10 days
                // qualifies and one due in 40 days does not.
                var selectedIds = _context.Containers
                    .Include(d => d.Signatures)
                    .Where(d =>
                        d.Status == oldStatus &&
                        d.Signatures.Where(s =>
                            (d.SaveType == DocumentEnums.ContainerSaveType.InformationStorage ||
                             d.ArchiveUntil > now) &&
                            s.UpdateDate < threshold &&
                            s.UpdateDate > DateTime.MinValue).Any())
                    .OrderBy(x => x.Created)
                    .Select(d => d.Id)
                    .Take(numberOfDocuments)
                    .ToList();
                
                // FindAsync returns tracked instances, so all status changes are written by the
                // single SaveChangesAsync after the loop.
                foreach (var containerId in selectedIds)
                {
                    var container = await _context.Containers.FindAsync(containerId);
                    
                    // A container that vanished between selection and load is logged and skipped
                    // instead of failing the batch.
                    if (container == null)
                    {
                        _logger.ErrorEntityNotFound("Id", containerId.ToString());
                        continue;
                    }
                    
                    container.Status = newStatus;
                }
                await _context.SaveChangesAsync();
        
                break;
        }
        _logger.DebugFunctionEnd(nameof(CheckStatusAsync), sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Runs synchronously and returns a completed task; statuses go to PostgreSQL as short and to
    /// Oracle as int, and other providers throw InvalidOperationException.
    /// </summary>
    public Task ResetContainers(DocumentEnums.ContainerStatus oldStatus, DocumentEnums.ContainerStatus newStatus)
    {
        switch (_context.DatabaseProvider)
        {
            case DatabaseProvider.PostgreSql:
                PostgreSqlStoredProcedures.ResetContainers(
                    _context,
                    (short)oldStatus,
                    (short)newStatus);
                break;
            case DatabaseProvider.Oracle:
                OracleStoredProcedures.ResetContainers(
                    _context,
                    (int)oldStatus,
                    (int)newStatus);
                break;
            default:
                throw new InvalidOperationException($"Недопустимый провайдер баз данных: {_context.DatabaseProvider}.");
        }
        
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns the tracked, non-deleted container for the id; FirstAsync throws
    /// InvalidOperationException when none matches.
    /// </summary>
    protected virtual async Task<ContainerEntity> GetDocumentByIdAsync(
        Guid documentId,
        SourceSystem ss)
    {
        return await _context.Containers.FirstAsync(d => d.Id == documentId && !d.IsDeleted);
    }

    /// <summary>
    /// True for InformationStorage, or for InformationSystem with ArchiveUntil after now:
    /// ArchiveUntil tomorrow gives true, yesterday or null gives false, and any other save type
    /// gives false.
    /// </summary>
    private static bool IsArchived(ContainerEntity container, DateTime now)
    {
        return container.SaveType == DocumentEnums.ContainerSaveType.InformationStorage
               || (container.SaveType == DocumentEnums.ContainerSaveType.InformationSystem
                   && container.ArchiveUntil > now);
    }
}
