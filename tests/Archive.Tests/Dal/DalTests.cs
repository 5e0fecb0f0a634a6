using System.Reflection;
using Archive.BE;
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.BE.RequestModels;
using Archive.DAL;
using Archive.DAL.DocumentRepository;
using Archive.DAL.UsersRepository;
using Archive.Enums.Policys;
using Archive.Logger.TimeTracer;
using Archive.Tests.Migrator;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NortaVio.DbMigrator;
using static Archive.Enums.DocumentEnums;

namespace Archive.Tests.Dal;

// The DAL as AddDal wires it, on a fresh database deployed from the Archive.Database.PostgreSql package.
public sealed class DalTests : IDisposable
{
    private readonly string _db = "dal_" + Guid.NewGuid().ToString("N");
    private readonly ServiceProvider _provider;
    private readonly IServiceScope _scope;

    public DalTests()
    {
        TestSettings.Deploy(_db);

        var services = TestSettings.DalServices(_db);
        _provider = services.BuildServiceProvider();
        _scope = _provider.CreateScope();
    }

    private T Get<T>() => _scope.ServiceProvider.GetRequiredService<T>();

    public void Dispose()
    {
        _scope.Dispose();
        _provider.Dispose();
        MigratorTests.DropDatabase(_db);
    }

    private async Task<(int storageId, int sourceSystemId)> AddStorageAndSourceSystemAsync()
    {
        var users = Get<IUserRepository>();
        var storageId = await users.AddStorageAsync(new Storage { Name = "st1" });
        var sourceSystemId = await users.AddSourceSystemAsync(new SourceSystem
        {
            Name = "ss1",
            NotificationAddress = "http://127.0.0.1:9/notify",
            Certificate = new Certificate("ab12", null, [1, 2, 3]),
            StorageClaims = [new StorageClaims { Storage = new StorageQuickLook { Id = storageId }, Claims = [ClaimEnum.Read, ClaimEnum.Write] }]
        });
        return (storageId, sourceSystemId);
    }

    private async Task<Guid> AddContainerAsync(int storageId, int sourceSystemId, string name)
    {
        var container = new Container
        {
            Id = Guid.NewGuid(),
            Name = name,
            Storage = new StorageQuickLook { Id = storageId },
            SourceSystem = new SourceSystemQuickLook { Id = sourceSystemId },
            SaveType = ContainerSaveType.InformationSystem,
            ArchiveUntilDate = DateTime.Now.AddYears(1),
            SignatureUpdateDate = DateTime.Now.AddDays(5),
            Signatures = [[1], [2]],
            Hashes = [[10], [20]],
            Metadata = new Dictionary<string, string> { ["k"] = "v" }
        };
        await Get<IContainerRepository>().AddContainerAsync(container);
        return container.Id;
    }

    [Fact]
    public async Task UserRepository_AddsStorageAndSourceSystem_WithCertificateAndClaims()
    {
        var (storageId, sourceSystemId) = await AddStorageAndSourceSystemAsync();

        var ss = await Get<IUserRepository>().GetSourceSystemOrDefaultAsync(sourceSystemId);
        Assert.Equal("ss1", ss!.Name);
        Assert.Equal("ab12", ss.Certificate.Thumbprint);
        Assert.Equal(storageId, Assert.Single(ss.StorageClaims).Storage.Id);
        Assert.Equal(new[] { ClaimEnum.Read, ClaimEnum.Write }, ss.StorageClaims[0].Claims.Order());
        Assert.Equal(sourceSystemId, (await Get<ICertificateRepository>().GetUserOrDefaultByThumbprintAsync("AB12"))!.Id);
        Assert.True(await Get<IUserRepository>().ExistsThumbprint("ab12"));
    }

    [Fact]
    public async Task ContainerRepository_AddsSearchesCountsAndWritesHistory()
    {
        var (storageId, sourceSystemId) = await AddStorageAndSourceSystemAsync();
        var id = await AddContainerAsync(storageId, sourceSystemId, "Invoice 1");
        await AddContainerAsync(storageId, sourceSystemId, "Act 2");
        var containers = Get<IContainerRepository>();

        var search = new ContainerSearch { Filters = new Filters { Name = "invoice", StorageIds = [storageId], IsArchived = true } };
        var found = Assert.Single(await containers.GetDocumentsAsync(search));
        Assert.Equal(id, found.Id);
        Assert.True(found.IsArchived);
        Assert.Equal(2, await containers.CountContainersAsync(new ContainerSearch { Filters = new Filters { SourceSystemId = sourceSystemId } }));

        await containers.AddContainerHistoryAsync(containerId: id, sourceSystemId: sourceSystemId, action: "A", actionDetails: "D");
        var history = (await containers.GetDocumentHistoryAsync(id)).ToList();
        Assert.Equal(new[] { "A", "Контейнер создан" }, history.Select(h => h.ActionName));
        Assert.Equal("ss1", history[0].SourceSystemName);
        Assert.Equal("v", (await containers.GetContainerOrDefaultAsync(id))!.Metadata["k"]);
    }

    [Fact]
    public async Task ContainerRepository_RemovesSignatureFoundBySignatureId()
    {
        var (storageId, sourceSystemId) = await AddStorageAndSourceSystemAsync();
        var id = await AddContainerAsync(storageId, sourceSystemId, "c");
        var containers = Get<IContainerRepository>();
        var signatureId = (await containers.GetSignaturesAsync(id)).First().Id;

        Assert.Equal(id, await containers.GetContainerIdBySignatureIdOrDefaultAsync(signatureId, default));
        Assert.Equal(2, (await containers.GetContainerBySignatureIdOrDefaultAsync(signatureId, default))!.Hashes.Count);
        await containers.RemoveSignatureFromContainerAsync(id, signatureId, sourceSystemId);

        Assert.Null(await containers.GetContainerIdBySignatureIdOrDefaultAsync(signatureId, default));
        var status = await containers.GetContainerStatusAsync(id, default);
        Assert.Equal(ContainerStatus.Uploaded, status.ContainerStatus);
        Assert.Single(status.SignatureStatuses);
    }

    [Fact]
    public async Task NotificationRepository_AddsSuperuserNotification_AndMarksItRead()
    {
        var users = Get<IUserRepository>();
        var author = await users.AddSuperuserAsync("admin", "t1");
        var reader = await users.AddSuperuserAsync("other", "t2");
        var notifications = Get<INotificationRepository>();

        await notifications.AddNotificationAsync(new SuperuserNotificationCreateRequest { Content = "hello", Created = DateTimeOffset.Now, CreatedSuperuserId = author });

        // Marking read happens in a later request, so through a new scope (a new context).
        using var request = _provider.CreateScope();
        notifications = request.ServiceProvider.GetRequiredService<INotificationRepository>();
        Assert.Empty(await notifications.GetNotificationsAsync(author));
        var notification = Assert.Single(await notifications.GetNotificationsAsync(reader));
        Assert.Equal(NotificationStatus.Unread, notification.Status);
        notification.MarkAsRead(DateTimeOffset.Now);
        await notifications.Update(notification);
        var read = await notifications.GetNotificationOrDefaultAsync(reader, notification.NotificationId);
        Assert.Equal(NotificationStatus.Read, read!.Status);
        Assert.NotNull(read.Read);
    }

    [Fact]
    public async Task StoredFunctions_MoveContainersBetweenStatuses()
    {
        var (storageId, sourceSystemId) = await AddStorageAndSourceSystemAsync();
        var first = await AddContainerAsync(storageId, sourceSystemId, "1");
        var second = await AddContainerAsync(storageId, sourceSystemId, "2");
        var containers = Get<IContainerRepository>();

        // get_updated_status_docs: the oldest one only, then the rest.
        Assert.Equal(new[] { first }, containers.ReserveDocumentsAndGetIds(ContainerStatus.Uploaded, ContainerStatus.Enhanced, 1));
        Assert.Equal(new[] { second }, containers.ReserveDocumentsAndGetIds(ContainerStatus.Uploaded, ContainerStatus.Enhanced, 5));

        // mark_containers: signatures fall due in 5 days, so a 1-day window marks nothing and a 10-day window marks both.
        await containers.CheckStatusAsync(1, 10, ContainerStatus.Enhanced, ContainerStatus.AwatingEnhancing);
        Assert.Equal(ContainerStatus.Enhanced, await containers.GetContainerStatusAsync(first));
        await containers.CheckStatusAsync(10, 10, ContainerStatus.Enhanced, ContainerStatus.AwatingEnhancing);
        Assert.Equal(ContainerStatus.AwatingEnhancing, await containers.GetContainerStatusAsync(first));
        Assert.Equal(ContainerStatus.AwatingEnhancing, await containers.GetContainerStatusAsync(second));
    }
}
