/*
 * Stores notices and the per-superuser rows that track whether each has been read, mapping them to
 * domain objects through the extension methods. A new notice is saved first so that it gets its
 * generated id. One unread row is then added for every superuser except its creator, and both
 * saves can run inside one transaction. Reads leave entities untracked, so Update can attach a
 * freshly built entity with the same key.
 */
using System.Diagnostics;
using Archive.BE;
using Archive.DAL.Base.Entitys;
using Archive.DAL.Base;
using Archive.DAL.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Archive.DAL;

public class NotificationRepository(ArchiveDbContext context, INotificationRepositoryLogger logger): INotificationRepository
{
    public async Task<SuperuserNotification?> GetNotificationOrDefaultAsync(int superuserId, int notificationId)
    {
        // The scope and the end log are written only when the call finishes, so an exception skips
        // the elapsed-time entry.
        using var _ = logger.BeginFunctionScope(nameof(GetNotificationOrDefaultAsync));

        logger.DebugFunctionBegin(nameof(GetNotificationOrDefaultAsync));
        var sw = Stopwatch.StartNew();

        var entity = await context.SuperuserNotifications
            .AsNoTracking()
            .Where(x => x.SuperuserId == superuserId && x.NotificationId == notificationId)
            .Include(x => x.Notification)
            .FirstOrDefaultAsync();

        logger.DebugFunctionEnd(nameof(GetNotificationOrDefaultAsync), sw.ElapsedMilliseconds);
        
        return entity?.ToDomain();
    }

    public async Task AddNotificationAsync(SuperuserNotificationCreateRequest notification, bool useTransaction = true)
    {
        using var _ = logger.BeginFunctionScope(nameof(AddNotificationAsync));

        logger.DebugFunctionBegin(nameof(AddNotificationAsync));
        var sw = Stopwatch.StartNew();

        // With a transaction, a failure in the second save rolls back the saved notice when the
        // uncommitted transaction is disposed. Without one, each save commits on its own.
        if (useTransaction)
        {
            using var transaction = await context.Database.BeginTransactionAsync();

            await AddNotificationImplAsync(notification);

            await transaction.CommitAsync();
        }
        else
        {
            await AddNotificationImplAsync(notification);
        }

        logger.DebugFunctionEnd(nameof(AddNotificationAsync), sw.ElapsedMilliseconds);
    }
    
    public async Task AddNotificationImplAsync(SuperuserNotificationCreateRequest notification)
    {
        var entity = new NotificationEntity
        {
            Content = notification.Content,
            Created = notification.Created.ToUnixTimeSeconds()
        };

        var notificationAddResult = await context.Notifications.AddAsync(entity);

        // This save must come first because the generated notice Id is read from the add result
        // below.
        await context.SaveChangesAsync();

        var superusers = await context.Superusers
            .AsNoTracking()
            .Where(x => x.Id != notification.CreatedSuperuserId)
            .ToListAsync();

        await context.SuperuserNotifications.AddRangeAsync(
            superusers.Select(x => new SuperuserNotificationEntity
            {
                SuperuserId = x.Id,
                NotificationId = notificationAddResult.Entity.Id,
                Read = null,
                Status = (int)NotificationStatus.Unread
            })
        );

        await context.SaveChangesAsync();
    }

    public async Task<List<SuperuserNotification>> GetNotificationsAsync(int superuserId)
    {
        return await context.SuperuserNotifications
            .AsNoTracking()
            .Where(x => x.SuperuserId == superuserId)
            .Include(x => x.Notification)
            .Select(x => x.ToDomain())
            .ToListAsync();
    }

    public async Task Update(SuperuserNotification notification)
    {
        // The built entity has no Notification, and Update marks all its columns modified, so Read
        // and Status are written from the domain values.
        var entity = notification.ToDomainShallow();

        context.SuperuserNotifications.Update(entity);
        
        await context.SaveChangesAsync();
    }
}
