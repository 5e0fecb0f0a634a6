/*
 * Runs the data-access layer against a real PostgreSQL database made for each test instance. The
 * constructor deploys the schema under a unique name and builds the DAL's service provider. Every
 * repository is then resolved from one scope, and Dispose releases scope, provider and database in
 * that order. The helpers add a storage and a source system granted read and write on it, then
 * containers tied to both. The test moves these containers through stored functions that reserve
 * containers by status and mark those whose signatures fall due.
 */
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.DAL.DocumentRepository;
using Archive.DAL.UsersRepository;
using Archive.Enums.Policys;
using Archive.Tests.Migrator;
using Microsoft.Extensions.DependencyInjection;
using static Archive.Enums.DocumentEnums;

namespace Archive.Tests.Dal;

// The DAL as AddDal wires it, on a fresh database deployed from the Archive.Database.PostgreSql package.
public sealed class DalTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
    /// database name.
    /// </summary>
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

    /// <summary>
    /// Scoped services resolve from the one scope, so all repositories in a test share its
    /// instances.
    /// </summary>
    private T Get<T>() => _scope.ServiceProvider.GetRequiredService<T>();

    public void Dispose()
    {
        // Scope and provider are disposed before the database drop so their connections are
        // released; DropDatabase also clears pools and forces the drop.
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
        // The signature update date, five days out, is what the status-marking windows below are
        // measured against.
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
        // The Id is set here before saving, so the caller gets it back without reading the
        // database.
        await Get<IContainerRepository>().AddContainerAsync(container);
        return container.Id;
    }

    [Fact]
    public async Task StoredFunctions_MoveContainersBetweenStatuses()
    {
        var (storageId, sourceSystemId) = await AddStorageAndSourceSystemAsync();
        // Added in this order, first is the older container, which the one-row reservation must
        // return.
        var first = await AddContainerAsync(storageId, sourceSystemId, "1");
        var second = await AddContainerAsync(storageId, sourceSystemId, "2");
        var containers = Get<IContainerRepository>();

        // get_updated_status_docs: the oldest one only, then the rest.
        Assert.Equal(new[] { first }, containers.ReserveDocumentsAndGetIds(ContainerStatus.Uploaded, ContainerStatus.Enhanced, 1));
        // first was already moved to Enhanced by the call above, so a limit of 5 yields only
        // second.
        Assert.Equal(new[] { second }, containers.ReserveDocumentsAndGetIds(ContainerStatus.Uploaded, ContainerStatus.Enhanced, 5));

        // mark_containers: signatures fall due in 5 days, so a 1-day window marks nothing and a 10-day window marks both.
        await containers.CheckStatusAsync(1, 10, ContainerStatus.Enhanced, ContainerStatus.AwatingEnhancing);
        // first is Enhanced here because the reservation moved it and the 1-day window left it
        // alone.
        Assert.Equal(ContainerStatus.Enhanced, await containers.GetContainerStatusAsync(first));
        // A 10-day window covers the 5-day due date, so both containers move to AwatingEnhancing.
        await containers.CheckStatusAsync(10, 10, ContainerStatus.Enhanced, ContainerStatus.AwatingEnhancing);
        Assert.Equal(ContainerStatus.AwatingEnhancing, await containers.GetContainerStatusAsync(first));
        Assert.Equal(ContainerStatus.AwatingEnhancing, await containers.GetContainerStatusAsync(second));
    }
}
