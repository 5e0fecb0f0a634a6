/*
 * Runs the signature updater as a separate process against its own PostgreSQL database and
 * RabbitMQ vhost. The tests then act only through shared state: they write containers straight
 * into that database with the DAL and poll the database and the RabbitMQ management API until the
 * program has acted on them. The fixture is created once for the class, so all tests share one
 * process and one database, and each test makes its own storage, source system and container. The
 * database and vhost must exist before the process starts, and Dispose stops the process before
 * removing them.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Archive.BE;
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.DAL;
using Archive.DAL.DocumentRepository;
using Archive.DAL.UsersRepository;
using Archive.Enums.Policys;
using Archive.Logger.TimeTracer;
using Archive.Tests.AdminApi;
using Archive.Tests.Consumer;
using Archive.Tests.Migrator;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NortaVio.DbMigrator;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using static Archive.Enums.DocumentEnums;
using static Archive.Tests.Consumer.ConsumerServiceFixture;

namespace Archive.Tests.Updater;

// The signature updater (026) run as its own program: `-c <content root>` with its shipped appsettings.json, a fresh database and
// vhost given as environment variables, short loop delays, the program copied beside the stand-in plugins in ../plugins and the CryptoPro stand-in on the library path.
public sealed class SignUpdaterFixture : IDisposable
{
    /// <summary>
    /// The updater's build path is taken from the consumer's by swapping two path segments, so both
    /// projects must keep the same output layout; a segment that is not found is left unchanged.
    /// </summary>
    private static readonly string Program = ConsumerServiceFixture.Program
        .Replace("018_NortaVioArchiveConsumerService", "026_ArchiveSignUpdaterService").Replace("NortaVio.Archive.Consumer.Service", "Archive.SignUpdaterService");
    /// <summary>
    /// Thirty-two hex digits without hyphens, shared by the database and vhost names so that each
    /// fixture instance gets names of its own.
    /// </summary>
    private readonly string _id = Guid.NewGuid().ToString("N");
    /// <summary>
    /// Holds both the plugins and app folders and is deleted recursively on Dispose.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory("updater").FullName;
    public string Db => "upd_" + _id;
    public string Vhost => "upd_" + _id;
    public readonly ServiceProvider Services;
    private readonly Process _program;

    public SignUpdaterFixture()
    {
        TestSettings.Deploy(Db);
        TestSettings.CreateVhost(Vhost);
        // The consumer's tests build the same stand-in plugins at the same time, so a failed build is tried again.
        for (var tries = 0; tries < 3; tries++)
        {
            // Installs the plugins into Root/plugins, which is where the copy in Root/app looks as
            // ../plugins.
            using var install = Process.Start("bash", [Path.Combine(Repo, "stubs", "plugins", "install.sh"), Path.Combine(Root, "plugins")])!;
            install.WaitForExit();
            if (install.ExitCode == 0)
                break;
        }
        var program = TestSettings.CopyProgram(Program, Path.Combine(Root, "app"));

        var connection = TestSettings.PostgresServer + ";Database=" + Db;
        // Connects to the same database as the program, so containers saved through it are the
        // ones the updater picks up.
        Services = TestSettings.DalServices(Db).BuildServiceProvider();

        // Passing -c with the copy's folder makes the program read the appsettings.json that was
        // copied there, and the environment variables below override its keys, with a double
        // underscore standing for the section separator.
        var start = new ProcessStartInfo("dotnet", [program, "-c", Path.Combine(Root, "app")]);
        start.Environment["LD_LIBRARY_PATH"] = Path.Combine(Repo, "stubs", "cryptopro", "bin");
        start.Environment["ConnectionStrings__DefaultConnection"] = connection;
        start.Environment["RabbitMq__VirtualHost"] = Vhost;
        // Loop delays of 300 ms and a one-second expiration wait keep each test's polling short.
        start.Environment["Enchancer__IncomingThreadDelayMs"] = start.Environment["Enchancer__ExistingThreadDelayMs"] = "300";
        start.Environment["Enchancer__NumberOfSecondsToWaitExpirationCheck"] = "1";
        _program = Process.Start(start)!;
    }

    public void Dispose()
    {
        // Killing the whole process tree first stops the program's connections before the vhost
        // and database are removed.
        _program.Kill(true);
        _program.WaitForExit();
        Services.Dispose();
        Management.DeleteAsync("vhosts/" + Vhost).Wait();
        MigratorTests.DropDatabase(Db);
        Directory.Delete(Root, true);
    }
}

public class SignUpdaterTests(SignUpdaterFixture updater) : IClassFixture<SignUpdaterFixture>
{
    /// <summary>
    /// Saves a container whose only signature is the given bytes, after adding a fresh storage and
    /// a source system with a unique name and read and write claims on it; returns the container id
    /// the updater will process.
    /// </summary>
    private async Task<Guid> SaveAsync(byte[] signature)
    {
        using var scope = updater.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<IUserRepository>();
        var storage = await users.AddStorageAsync(new Storage { Name = "st" });
        var sourceSystem = await users.AddSourceSystemAsync(new SourceSystem
        {
            Name = "ss" + Guid.NewGuid().ToString("N"), NotificationAddress = "http://127.0.0.1:9/notify",
            Certificate = new Certificate(Guid.NewGuid().ToString("N"), null, [1]),
            StorageClaims = [new StorageClaims { Storage = new StorageQuickLook { Id = storage }, Claims = [ClaimEnum.Read, ClaimEnum.Write] }]
        });
        var container = new Container
        {
            Id = Guid.NewGuid(), Name = "c", Storage = new StorageQuickLook { Id = storage }, SourceSystem = new SourceSystemQuickLook { Id = sourceSystem },
            SaveType = ContainerSaveType.InformationSystem, ArchiveUntilDate = DateTime.Now.AddYears(1), SignatureUpdateDate = DateTime.Now,
            Signatures = [signature], Hashes = [[2]], Metadata = []
        };
        await scope.ServiceProvider.GetRequiredService<IContainerRepository>().AddContainerAsync(container);
        return container.Id;
    }

    /// <summary>
    /// The caller lists the failure statuses as acceptable too, so the wait ends on whichever final
    /// status arrives and the Assert.Equal after it shows the actual one.
    /// </summary>
    private Task<ContainerStatus> StatusAsync(Guid id, params ContainerStatus[] until) =>
        Eventually(() => Task.FromResult((ContainerStatus)Convert.ToInt32(Sql(updater.Db, "SELECT status FROM documents WHERE id = @p0", id))), until.Contains);

    // The history row is written after the status, so the count is awaited up to the expected one.
    private Task<long> HistoryCount(Guid id, ContainerStatus status, long expected) =>
        Eventually(() => Task.FromResult((long)Sql(updater.Db, "SELECT count(*) FROM document_history WHERE document_id = @p0 AND new_status = @p1", id, (int)status)!), n => n >= expected);

    private async Task<bool> QueuedAsync(string queue, Guid id)
    {
        // ack_requeue_true returns the fetched messages to the queue, so the check does not
        // consume them and a later check can still see them; only the first 100 messages are
        // examined.
        var response = await Management.PostAsync($"queues/{updater.Vhost}/{queue}/get",
            new StringContent("{\"count\":100,\"ackmode\":\"ack_requeue_true\",\"encoding\":\"auto\"}", Encoding.UTF8, "application/json"));
        // A message matches when its payload text contains the id in its default hyphenated form.
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!.AsArray().Any(m => m!["payload"]!.ToString().Contains(id.ToString()));
    }

    [Fact]
    public async Task S1S2_SavedContainer_IsEnhanced_AndItsNotificationAndSignatureMessagesQueued()
    {
        var id = await SaveAsync(ContainerApiTests.Sign([1, 2, 3]));

        // The Sign helper from the container API tests gives a valid CMS signature, so this
        // container is expected to reach Enhanced.
        Assert.Equal(ContainerStatus.Enhanced, await StatusAsync(id, ContainerStatus.Enhanced, ContainerStatus.Error, ContainerStatus.CheckedWithErrors));
        Assert.Equal(1, await HistoryCount(id, ContainerStatus.Enhanced, 1));
        // After enhancement, the stored update date equals the expiry of the timestamp authority's
        // certificate.
        Assert.Equal(TestCertificates.LocalTsaNotAfter, (DateTime)Sql(updater.Db, "SELECT update_date FROM document_signatures WHERE document_id = @p0", id)!);
        Assert.True(await Eventually(() => QueuedAsync("archive.notifications.queue", id), x => x));
        Assert.True(await Eventually(() => QueuedAsync("archive.signatures.queue", id), x => x));
    }

    [Fact]
    public async Task ContainerWithNearExpirySignature_IsRenewed()
    {
        var id = await SaveAsync(ContainerApiTests.Sign([1, 2, 3]));
        await StatusAsync(id, ContainerStatus.Enhanced);

        // Moving the update date to ten days from now makes the signature near expiry, so the
        // updater enhances it again and resets the date to the timestamp authority's expiry.
        Sql(updater.Db, "UPDATE document_signatures SET update_date = @p1 WHERE document_id = @p0", id, DateTime.Now.AddDays(10));

        Assert.Equal(TestCertificates.LocalTsaNotAfter, await Eventually(() => Task.FromResult((DateTime)Sql(updater.Db,
            "SELECT update_date FROM document_signatures WHERE document_id = @p0", id)!), d => d == TestCertificates.LocalTsaNotAfter));
        Assert.Equal(ContainerStatus.Enhanced, await StatusAsync(id, ContainerStatus.Enhanced));
        // One Enhanced history row comes from the first enhancement and one from the renewal.
        Assert.Equal(2, await HistoryCount(id, ContainerStatus.Enhanced, 2));
        // The renewal added a second archive timestamp beside the first enhancement's.
        var signer = new CmsSignedData((byte[])Sql(updater.Db, "SELECT sign FROM document_signatures WHERE document_id = @p0", id)!).GetSignerInfos().GetSigners().Single();
        Assert.Equal(2, signer.UnsignedAttributes.GetAll(new DerObjectIdentifier("1.2.840.113549.1.9.16.2.48")).Count);
    }

    // A failure other than a verification error code leaves the container checked with errors, and the source system is told.
    [Fact]
    public async Task UnparsableSignature_EndsCheckedWithErrors_WithHistoryAndNotification()
    {
        // Three plain bytes are not a CMS structure, so the updater fails while parsing rather
        // than returning a verification error code.
        var id = await SaveAsync([1, 2, 3]);

        Assert.Equal(ContainerStatus.CheckedWithErrors, await StatusAsync(id, ContainerStatus.Error, ContainerStatus.CheckedWithErrors, ContainerStatus.Enhanced));
        Assert.Equal(1, await HistoryCount(id, ContainerStatus.CheckedWithErrors, 1));
        Assert.True(await Eventually(() => QueuedAsync("archive.notifications.queue", id), x => x));
    }
}
