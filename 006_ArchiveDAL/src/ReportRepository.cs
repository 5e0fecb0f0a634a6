/*
 * Reads and writes report requests and their per-storage, per-source-system rows through the EF
 * Core context, and fills those rows with container counts. A report is created with
 * SaveReportRequestAsync, InitReportDataAsync then adds one empty row for each storage and
 * source-system pair, and CalculateAsync fills each row's missing amounts before marking the
 * request Ready. GetProgressAsync reports how many amounts are filled, and GetReportDataAsync
 * returns them only once the status is Ready. Listing and counting accept a nullable list of
 * manageable storage ids: null means no restriction, and a non-null list keeps only reports whose
 * rows all fall inside it.
 */
using System.Diagnostics;
using Archive.BE;
using Archive.BE.Auth;
using Archive.DAL.Base;
using Archive.DAL.Base.Entitys;
using Archive.DAL.Extensions;
using Microsoft.EntityFrameworkCore;
using Archive.Helpers;
using static Archive.Enums.DocumentEnums;

namespace Archive.DAL;

/// <summary>
/// Репозиторий отчетов.
/// </summary>
public class ReportRepository : IReportRepository
{
    /// <summary>
    /// One context is shared by every method; CalculateAsync and DeleteReportAsync depend on the
    /// entities they load being tracked by it so that SaveChangesAsync persists the changes.
    /// </summary>
    private readonly ArchiveDbContext _context;
    private readonly ReportRepositoryLogger _logger;

    /// <summary>
    /// Конструктор репозитория отчетов.
    /// </summary>
    public ReportRepository(ArchiveDbContext context, ReportRepositoryLogger logger)
    {
        _context = context;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<List<StorageQuickLook>> ResolveStorageNamesAsync(CancellationToken cancellationToken)
    {
        // Loads every storage with no filter; the quick-look projection runs in memory after the
        // rows are fetched.
        var storages = await _context.Storages
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        return storages.Select(x => x.ToDomainObjectQuickLook()).ToList();
    }

    /// <inheritdoc />
    public async Task<List<SourceSystemQuickLook>> ResolveUserNamesAsync(CancellationToken cancellationToken)
    {
        // Reads source systems, not a separate user table; their ids are the UserId values kept in
        // report rows.
        var users = await _context.SourceSystems
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        return users.Select(x => x.ToDomainObjectQuickLook()).ToList();
    }

    /// <inheritdoc />
    public async Task<bool> CanViewReportAsync(string reportId, List<int>? manageable, CancellationToken cancellationToken)
    {
        // A null list means the caller is not limited to particular storages, so no query is made.
        if (manageable == null)
        {
            return true;
        }

        // FirstAsync throws when no request has this id rather than returning false.
        var model = await _context.ReportRequests
            .AsNoTracking()
            .Include(x => x.ReportDatas)
            .FirstAsync(x => x.Id == reportId, cancellationToken);

        // Distinct storage ids of the report's rows are handed with the allowed list to the Inside
        // extension, which decides the result.
        var storageIds = model.ReportDatas.Select(x => x.StorageId).Distinct().ToArray();
        return storageIds.Inside(manageable);
    }

    /// <inheritdoc />
    public async Task<long> CountAsync(List<int>? manageable, CancellationToken cancellationToken)
    {
        IQueryable<ReportRequestEntity> query = _context.ReportRequests
            .AsNoTracking()
            .AsQueryable();

        if (manageable != null)
        {
            // All is true for a report with no rows, so such reports are counted as well.
            query = query.Where(x => x.ReportDatas.All(x => manageable.Contains(x.StorageId)));
        }

        var count = await query.LongCountAsync(cancellationToken);
        return count;
    }

    /// <inheritdoc />
    public async Task<List<ReportRequest>> GetReportsAsync(ReportFilter filter, CancellationToken cancellationToken)
    {
        using var loggerFunctionScope = _logger.BeginFunctionScope();

        _logger.DebugFunctionBegin();
        var sw = Stopwatch.StartNew();

        _logger.DebugParameterReceived(nameof(filter), filter);

        // An empty (not null) list allows no storage, so nothing can match and the query is
        // skipped; note this return also skips the end-of-function log.
        if (filter.Manageable is { Count: 0 })
        {
            return new List<ReportRequest>();
        }

        IQueryable<ReportRequestEntity> query = _context.ReportRequests
            .AsNoTracking()
            .Include(x => x.ReportDatas)
            .AsQueryable();

        if (filter.Manageable != null)
        {
            // Keeps reports whose rows all lie in allowed storages; a report with no rows also
            // passes, since All holds over an empty set.
            query = query.Where(x => x.ReportDatas.All(x => filter.Manageable.Contains(x.StorageId)));
        }

        if (filter.StorageId != null)
        {
            // Unlike the manageable filter, one row in the given storage is enough for a report to
            // match.
            query = query.Where(x => x.ReportDatas.Select(x => x.StorageId).Contains(filter.StorageId.Value));
        }

        // Newest first; ordering before Skip keeps pages stable. Page is 1-based: Page 3 with
        // Amount 20 skips 40 and takes 20.
        query = query.OrderByDescending(x => x.Created)
            .Skip((filter.Page - 1) * filter.Amount)
            .Take(filter.Amount);

        var result = (await query.ToListAsync(cancellationToken)).Select(x => x.ToDomain()).ToList();

        _logger.DebugValue(nameof(result), result);
        _logger.DebugFunctionEnd(sw.ElapsedMilliseconds);

        return result;
    }

    /// <summary>
    /// Подсчитать итоговое количество документов в состояниях Доступно + Перемещено + Удалено с заматченными датами заполнения.
    /// </summary>
    private async Task<long> CalculateArchivedAsync(int storageId, int userId, DateTimeOffset alignedFinalDate, DateTimeOffset yearThreshold, DateTimeOffset monthThreshold, CancellationToken cancellationToken)
    {
        // Sums three counts. Available containers count when created within the last year, saved
        // as information storage, or archived until after the month threshold.
        var archivedAmount = await _context.Containers
            .AsNoTracking()
            .LongCountAsync(container => container.StorageId == storageId
                                         && container.SourceSystemId == userId
                                         && container.Created < alignedFinalDate.DateTime
                                         && container.Status == ContainerStatus.Available
                                         && (container.Created > yearThreshold.DateTime
                                             || container.SaveType == ContainerSaveType.InformationStorage
                                             || container.ArchiveUntil.HasValue && container.ArchiveUntil.Value > monthThreshold.DateTime),
                cancellationToken);

        // Containers removed to archive that once reached Available count when created within the
        // year, or when their first history record with the deletion action is dated after the
        // month threshold.
        var deletedAmount = await _context.Containers
            .AsNoTracking()
            .Include(x => x.HistoryRecords)
            .LongCountAsync(container => container.StorageId == storageId
                                         && container.SourceSystemId == userId
                                         && container.Created < alignedFinalDate.DateTime
                                         && container.Status == ContainerStatus.RemovedToArchive
                                         && container.HistoryRecords.Any(x => x.NewStatus == (int)ContainerStatus.Available)
                                         && (container.Created > yearThreshold.DateTime
                                             || container.HistoryRecords.First(x => x.Action == "Контейнер удалён").ActionDate > monthThreshold.DateTime),
                cancellationToken);

        // Error containers that once reached Available count when recent, or when their latest
        // status-change record is after the month threshold; these containers are also counted by
        // CalculateErrorAsync.
        var extendedAmount = await _context.Containers
            .AsNoTracking()
            .Include(x => x.HistoryRecords)
            .LongCountAsync(container => container.StorageId == storageId
                                         && container.SourceSystemId == userId
                                         && container.Created < alignedFinalDate.DateTime
                                         && (container.Status == ContainerStatus.Error
                                             || container.Status == ContainerStatus.LongTermStorageError)
                                         && container.HistoryRecords.Any(x => x.NewStatus == (int)ContainerStatus.Available)
                                         && (container.Created > yearThreshold.DateTime
                                             || container.HistoryRecords
                                                 .OrderByDescending(x => x.ActionDate)
                                                 .First(x => x.Action == "Изменён статус контейнера" || x.NewStatus != null).ActionDate > monthThreshold.DateTime),
                cancellationToken);

        return archivedAmount + deletedAmount + extendedAmount;
    }

    /// <summary>
    /// Подсчитать итоговое количество документов в состоянии Ошибка с заматченными датами заполнения.
    /// </summary>
    private async Task<long> CalculateErrorAsync(int storageId, int userId, DateTimeOffset alignedFinalDate, CancellationToken cancellationToken)
    {
        // Counts every container in either error status, with no threshold check, up to the final
        // date.
        var errorAmount = await _context.Containers
            .AsNoTracking()
            .LongCountAsync(container => container.StorageId == storageId
                                         && container.SourceSystemId == userId
                                         && container.Created < alignedFinalDate.DateTime
                                         && (container.Status == ContainerStatus.Error
                                             || container.Status == ContainerStatus.LongTermStorageError),
                cancellationToken);

        return errorAmount;
    }

    /// <summary>
    /// Подсчитать итоговое количество документов в состояниях:
    /// Удалено успешно + Удалено вовремя + Помещено в архив + В архиве
    /// </summary>
    private async Task<long> CalculateOtherAsync(int storageId, int userId, DateTimeOffset alignedFinalDate, DateTimeOffset yearThreshold, DateTimeOffset monthThreshold, CancellationToken cancellationToken)
    {
        // Because && binds tighter than ||, the last four Available conditions form one
        // alternative: available, saved to an information system, older than a year, and archived
        // until before the month threshold.
        var otherAmount = await _context.Containers
            .AsNoTracking()
            .LongCountAsync(container => container.StorageId == storageId
                                         && container.SourceSystemId == userId
                                         && container.Created < alignedFinalDate.DateTime
                                         && (container.Status == ContainerStatus.AutoDeleted
                                             || container.Status == ContainerStatus.DeletedByTimeExpiry
                                             || container.Status == ContainerStatus.LongTermStorage
                                             || container.Status == ContainerStatus.Available
                                             && container.SaveType == ContainerSaveType.InformationSystem
                                             && container.Created < yearThreshold.DateTime
                                             && container.ArchiveUntil.HasValue
                                             && container.ArchiveUntil.Value < monthThreshold.DateTime),
                           cancellationToken);

        return otherAmount;
    }

    /// <summary>
    /// Подсчитать итоговое количество документов.
    /// </summary>
    private async Task<long> CalculateTotalAsync(int storageId, int userId, DateTimeOffset alignedFinalDate, CancellationToken cancellationToken)
    {
        // Total is every container of this storage and source system created before the final
        // date, whatever its status.
        var totalAmount = await _context.Containers
            .AsNoTracking()
            .LongCountAsync(container => container.StorageId == storageId
                                         && container.SourceSystemId == userId
                                         && container.Created < alignedFinalDate.DateTime, cancellationToken);

        return totalAmount;
    }

    /// <inheritdoc />
    public async Task<List<(string, double)>> GetProgressAsync(List<string> reportRequestIds, CancellationToken cancellationToken)
    {
        // Ids with no matching request are simply absent, and the output follows the query's
        // order, not the order of the input ids.
        var requests = await _context.ReportRequests
            .AsNoTracking()
            .Include(x => x.ReportDatas)
            .Where(x => reportRequestIds.Contains(x.Id))
            .ToListAsync(cancellationToken);

        var result = new (string, double)[requests.Count];
        for (var i = 0; i < requests.Count; i++)
        {
            // Each row adds one per filled amount, so a row counts 0 to 4.
            var current = requests[i].ReportDatas.Aggregate(0.0, (acc, next) =>
            {
                if (next.ContainerAmountArchived.HasValue)
                {
                    acc += 1;
                }

                if (next.ContainerAmountError.HasValue)
                {
                    acc += 1;
                }

                if (next.ContainerAmountOther.HasValue)
                {
                    acc += 1;
                }

                if (next.ContainerAmountTotal.HasValue)
                {
                    acc += 1;
                }

                return acc;
            }) / ((requests[i].ReportDatas.Count != 0 ? requests[i].ReportDatas.Count : 1) * 4);

            result[i] = (requests[i].Id, current);
        }

        return result.ToList();
    }

    /// <inheritdoc />
    public async Task CalculateAsync(string reportRequestId, CancellationToken cancellationToken)
    {
        // Loaded with tracking, so the status change at the end is saved by the last
        // SaveChangesAsync.
        var reportRequest = await _context.ReportRequests.FirstAsync(x => x.Id == reportRequestId,
            cancellationToken);

        // Пограничная дата заполнения, если документ имеет более позднюю дату, то он считаться не будет.
        var alignedFinalDate = DateTimeOffset.FromUnixTimeSeconds(reportRequest.AlignedFinalDate);

        // Граница заполнения, при переходе которой документ уже нельзя считать недавно созданным.
        var yearThreshold = alignedFinalDate.AddYears(-1);
        // Both thresholds are taken back from the final date, so a container created eleven months
        // before it is recent while one created thirteen months before is not.
        var monthThreshold = alignedFinalDate.AddMonths(-1);

        // Rows are tracked as well; only amounts still null are computed, so a rerun after
        // cancellation or failure resumes where the last save stopped.
        var reportData = await _context.ReportData.Where(x => x.ReportRequestId == reportRequestId).ToListAsync(cancellationToken);

        foreach (var data in reportData)
        {
            if (data.ContainerAmountArchived == null)
            {
                data.ContainerAmountArchived =
                    await CalculateArchivedAsync(data.StorageId, data.UserId, alignedFinalDate, yearThreshold,
                        monthThreshold, cancellationToken);

                _context.ReportData.Update(data);
                // Saving after each amount lets GetProgressAsync see partial progress and keeps
                // finished work if a later query fails.
                await _context.SaveChangesAsync(cancellationToken);
            }

            if (data.ContainerAmountError == null)
            {
                data.ContainerAmountError =
                    await CalculateErrorAsync(data.StorageId, data.UserId, alignedFinalDate, cancellationToken);

                _context.ReportData.Update(data);
                await _context.SaveChangesAsync(cancellationToken);
            }

            if (data.ContainerAmountOther == null)
            {
                data.ContainerAmountOther =
                    await CalculateOtherAsync(data.StorageId, data.UserId, alignedFinalDate, yearThreshold,
                        monthThreshold, cancellationToken);

                _context.ReportData.Update(data);
                await _context.SaveChangesAsync(cancellationToken);
            }

            if (data.ContainerAmountTotal == null)
            {
                data.ContainerAmountTotal =
                    await CalculateTotalAsync(data.StorageId, data.UserId, alignedFinalDate, cancellationToken);

                _context.ReportData.Update(data);
                await _context.SaveChangesAsync(cancellationToken);
            }
        }

        // The status becomes Ready only after every row has all four amounts. GetReportDataAsync
        // relies on this before it reads the amounts with .Value.
        reportRequest.Status = (int)ReportStatus.Ready;
        // If any amount query throws, this line is not reached and the status stays as it was.
        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ReportRequest> GetReportRequestAsync(string reportRequestId, CancellationToken cancellationToken)
    {
        var reportRequest = await _context.ReportRequests
            .AsNoTracking()
            .Include(x => x.ReportDatas)
            .FirstAsync(x => x.Id == reportRequestId, cancellationToken);

        return reportRequest.ToDomain();
    }

    /// <inheritdoc />
    public async Task<ReportData> GetReportDataAsync(string reportRequestId, CancellationToken cancellationToken)
    {
        // Only the status is needed, but the whole request row is fetched; a missing id makes
        // FirstAsync throw.
        var status = await _context.ReportRequests
            .AsNoTracking()
            .FirstAsync(x => x.Id == reportRequestId, cancellationToken);

        if (status.Status != (int)ReportStatus.Ready)
        {
            throw new InvalidOperationException(
                $"Unable to get data for report. Status is not {ReportStatus.Ready}. " +
                $"Report request ID = {reportRequestId}.");
        }

        // Rows are grouped by storage in memory, and within each storage users are listed from
        // largest total down.
        var reportData = await _context.ReportData
            .AsNoTracking()
            .Where(x => x.ReportRequestId == reportRequestId)
            .ToListAsync(cancellationToken);

        return new ReportData
        {
            Storages = reportData.GroupBy(x => x.StorageId)
                .Select(reportDataForStorage => new ReportStorageData
                {
                    StorageId = reportDataForStorage.Key,
                    Users = reportDataForStorage.Select(x => new ReportUserData
                        {
                            UserId = x.UserId,
                            Data = new ReportAmounts
                            {
                                Archived = x.ContainerAmountArchived.Value,
                                Error = x.ContainerAmountError.Value,
                                Other = x.ContainerAmountOther.Value,
                                Total = x.ContainerAmountTotal ?? 0
                            }
                        }).OrderByDescending(x => x.Data.Total).ToList()
                }).OrderByDescending(x => x.Data.Total).ToList()
        };
    }

    /// <inheritdoc />
    public async Task InitReportDataAsync(ReportRequest request, CancellationToken cancellationToken)
    {
        using var loggerFunctionScope = _logger.BeginFunctionScope();

        var sw = Stopwatch.StartNew();
        _logger.DebugFunctionBegin();

        _logger.DebugParameterReceived("StorageIds", request.StorageIds);

        // The entity is built only to get the request id; it is not added to the context here, so
        // the request must be saved separately, for example by SaveReportRequestAsync.
        var model = ReportRequestEntity.FromDomain(request);
        var requestId = model.Id;

        var storageIds = request.StorageIds;

        var reportData = new List<ReportDataEntity>();
        foreach (var storageId in storageIds)
        {
            // Source systems that have containers in this storage, even if no longer linked to it.
            var containerUserIds = await _context.Containers
                .AsNoTracking()
                .Where(x => x.StorageId == storageId)
                .Select(x => x.SourceSystemId)
                .Distinct()
                .ToListAsync(cancellationToken);

            // Source systems linked to this storage through the join table, even if they have no
            // containers there.
            var storageUserIds = await _context.SourceSystems
                .AsNoTracking()
                .Include(x => x.SourceSystemStorages)
                .Where(x => x.SourceSystemStorages.Select(x => x.StorageId).Contains(storageId))
                .Select(x => x.Id)
                .ToListAsync(cancellationToken);

            // The union, made distinct, gives one empty row per source system, so a system both
            // linked and holding containers is not added twice.
            var emptyReportData = containerUserIds
                .Concat(storageUserIds)
                .Distinct()
                .ToList()
                .Select(userId => new ReportDataEntity
                {
                    ReportRequestId = requestId,
                    StorageId = storageId,
                    UserId = userId,
                    ContainerAmountArchived = null,
                    ContainerAmountError = null,
                    ContainerAmountOther = null,
                })
                .ToList();

            reportData.AddRange(emptyReportData);
        }

        // An empty list is only logged; the add and save below still run and write nothing.
        if (reportData.Count == 0)
        {
            _logger.WarningReportDataEmpty();
        }

        await _context.ReportData.AddRangeAsync(reportData, cancellationToken);
        await _context.SaveChangesAsync(cancellationToken);

        _logger.DebugFunctionEnd(sw.ElapsedMilliseconds);
    }

    /// <inheritdoc />
    public async Task UpdateReportRequestAsync(ReportRequest newReportRequest, CancellationToken cancellationToken)
    {
        // Update attaches the rebuilt entity as modified, so every mapped column is overwritten
        // with the incoming values rather than only changed ones.
        var model = ReportRequestEntity.FromDomain(newReportRequest);
        _context.ReportRequests.Update(model);
        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task SaveReportRequestAsync(ReportRequest request, CancellationToken cancellationToken)
    {
        var model = ReportRequestEntity.FromDomain(request);
        await _context.ReportRequests.AddAsync(model, cancellationToken);
        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task DeleteReportAsync(string reportRequestId, CancellationToken cancellationToken)
    {
        // Rows are loaded with the request so that both can be removed in one SaveChangesAsync;
        // FirstAsync throws when the id is unknown.
        var reportRequest = await _context.ReportRequests
            .Include(x => x.ReportDatas)
            .FirstAsync(x => x.Id == reportRequestId, cancellationToken);

        _context.ReportData.RemoveRange(reportRequest.ReportDatas);
        _context.ReportRequests.Remove(reportRequest);

        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<bool> ReportRequestExistsByIdAsync(string reportRequestId, CancellationToken cancellationToken)
    {
        // AnyAsync checks existence without loading the request.
        var reportRequestExists = await _context.ReportRequests.AnyAsync(x => x.Id == reportRequestId, cancellationToken);
        return reportRequestExists;
    }
}
