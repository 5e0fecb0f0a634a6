using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Archive.BE;
using Archive.BE.AdditionalOcspServices;
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.BE.Notifications;
using Archive.BL.AdditionalOcspServices;
using Archive.BL.DocumentLogic;
using Archive.BL.NotificationLogic;
using Archive.DAL;
using Archive.DAL.DocumentRepository;
using Archive.DAL.UsersRepository;
using Archive.Enums.Policys;
using Archive.Logger.TimeTracer;
using Archive.Services.MessageBroker.Common;
using Archive.Services.MessageBroker.Consumer;
using Archive.Tests.Migrator;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NortaVio.Archive.Base;
using NortaVio.DbMigrator;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using static Archive.Enums.DocumentEnums;
using KeyGenerationParameters = Org.BouncyCastle.Crypto.KeyGenerationParameters;

namespace Archive.Tests.Bl;

// The business layer on a fresh database deployed from the Archive.Database.PostgreSql package.
public sealed class BlTests : IDisposable
{
    private readonly string _db = "bl_" + Guid.NewGuid().ToString("N");
    private readonly ServiceProvider _provider;
    private readonly IServiceScope _scope;

    public BlTests()
    {
        TestSettings.Deploy(_db);

        var services = TestSettings.DalServices(_db);
        services.AddAdditionalOcspServiceManager().AddNotifications()
            .AddScoped<IDocumentSavingBL, DocumentSavingBL>().AddScoped<IDocumentSearchBl, DocumentSearchBl>();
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

    private async Task<(int storageId, int sourceSystemId)> AddSourceSystemAsync(string notificationAddress)
    {
        var users = Get<IUserRepository>();
        var storageId = await users.AddStorageAsync(new Storage { Name = "st" });
        var sourceSystemId = await users.AddSourceSystemAsync(new SourceSystem
        {
            Name = "ss",
            NotificationAddress = notificationAddress,
            Certificate = new Certificate("cd34", null, [1]),
            StorageClaims = [new StorageClaims { Storage = new StorageQuickLook { Id = storageId }, Claims = [ClaimEnum.Write] }]
        });
        return (storageId, sourceSystemId);
    }

    // A detached CMS signature (RSA, SHA-256) whose messageDigest is the SHA-256 of the document.
    private static byte[] Sign(byte[] document)
    {
        var (certificate, key) = TestCertificates.Make(gost: false, DateTime.UtcNow.AddYears(1));
        var cms = new CmsSignedDataGenerator();
        cms.AddSigner(key, certificate, CmsSignedGenerator.DigestSha256);
        return cms.Generate(new CmsProcessableByteArray(document), false).GetEncoded();
    }

    private async Task<Guid> SaveContainerAsync(int storageId, int sourceSystemId, byte[] document)
    {
        var container = new Container
        {
            Id = Guid.NewGuid(),
            Name = "Contract",
            Storage = new StorageQuickLook { Id = storageId },
            SaveType = ContainerSaveType.Temporary,
            ArchiveUntilDate = DateTime.Now.AddYears(1),
            SignatureUpdateDate = DateTime.Now,
            Signatures = [Sign(document)],
            Metadata = []
        };
        return await Get<IDocumentSavingBL>().SaveContainerAsync(container, sourceSystemId);
    }

    [Fact]
    public async Task DocumentSavingBl_SavesSignedContainer_FoundByDocumentHash()
    {
        var (storageId, sourceSystemId) = await AddSourceSystemAsync(null);
        var document = Encoding.UTF8.GetBytes("Договор № 5");

        var id = await SaveContainerAsync(storageId, sourceSystemId, document);

        var search = Get<IDocumentSearchBl>();
        var found = Assert.Single(await search.GetDocuments(SHA256.HashData(document)));
        Assert.Equal(id, found.Id);
        Assert.Equal(ContainerStatus.Uploaded, await search.GetContainerStatusAsync(id));
    }

    private sealed class RecordingConsumer : IConsumer
    {
        public readonly List<IQueueMessage> Delayed = [];
        public Result<Unit, string> Publish(IQueueMessage message) => throw new NotSupportedException();
        public Result<Unit, string> PublishDelayed(IQueueMessage message) { Delayed.Add(message); return Result.Ok<Unit, string>(default); }
        public Result<Unit, string> SetCallback(Func<IConsumer, MessageInfo, CancellationToken, Task<Result<Unit, string>>> callback, CancellationToken cancellationToken) => throw new NotSupportedException();
        public Result<Unit, string> Reset() => throw new NotSupportedException();
        public long GetDelay() => 0;
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task StatusNotificationManager_PostsQueuedNotification_AndWritesHistory()
    {
        var port = FreePort();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        var (storageId, sourceSystemId) = await AddSourceSystemAsync($"http://127.0.0.1:{port}/notify");
        var id = await SaveContainerAsync(storageId, sourceSystemId, [7]);
        var manager = Get<INotificationManager<StatusNotification>>();

        var received = http.GetContextAsync();
        var notification = await manager.DequeueNotification($"{{\"Message\":{{\"ContainerId\":\"{id}\",\"NewStatus\":{(int)ContainerStatus.Enhanced}}}}}");
        var sending = manager.Notify(new RecordingConsumer(), notification);
        var context = await received;
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        context.Response.Close();

        Assert.Equal(NotificationResult.Sent, await sending);
        Assert.Contains(id.ToString(), body);
        Assert.Equal(sourceSystemId, notification.UserId);
        Assert.Contains(await Get<IContainerRepository>().GetDocumentHistoryAsync(id), h => h.ActionName == "Уведомление получено");
    }

    [Fact]
    public async Task StatusNotificationManager_RequeuesWhenTheAddressRefuses()
    {
        var (storageId, sourceSystemId) = await AddSourceSystemAsync($"http://127.0.0.1:{FreePort()}/notify");
        var id = await SaveContainerAsync(storageId, sourceSystemId, [8]);
        var consumer = new RecordingConsumer();
        var notification = new NotificationQueueMessage<StatusNotification> { Message = new StatusNotification(id, ContainerStatus.Error) };

        Assert.Equal(NotificationResult.Failed, await Get<INotificationManager<StatusNotification>>().Notify(consumer, notification));
        Assert.Same(notification, Assert.Single(consumer.Delayed));
    }

    [Fact]
    public async Task AdditionalOcspServiceManager_AddsUpdatesAndDeletes()
    {
        // Each step is its own API request, so its own scope (a new context).
        IAdditionalOcspServiceManager Request() => _provider.CreateScope().ServiceProvider.GetRequiredService<IAdditionalOcspServiceManager>();
        var id = await Request().AddAsync(new AdditionalOcspServiceCreateValidatedRequest(
            "Test CA", new Uri("http://127.0.0.1/ocsp"), 2, new Uri("http://127.0.0.1/tsp"), null));

        // An empty TSP address in the API request comes as the DeleteTspUrlIfEmpty flag.
        await Request().UpdateAsync(new AdditionalOcspServiceUpdateValidatedRequest(id, null, new Uri("http://127.0.0.1/ocsp2"), 5, null,
            AdditionalOcspServiceUpdateValidatedRequest.UpdateFlags.DeleteTspUrlIfEmpty));
        var updated = await Request().GetByIdAsync(id);
        Assert.Equal(("Test CA", "http://127.0.0.1/ocsp2", 5, false),
            (updated.IssuerCn, updated.OcspUrl.ToString(), updated.Priority, updated.TspUrl.HasValue));

        await Request().DeletedByIdAsync(id);
        Assert.Empty(await Request().GetByIssuerAsync("Test CA"));
    }
}
