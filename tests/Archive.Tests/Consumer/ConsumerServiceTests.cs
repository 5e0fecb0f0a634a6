/*
 * Runs the consumer service as a separate dotnet process against PostgreSQL databases and a
 * RabbitMQ virtual host of its own, and checks its effects from outside. ConsumerServiceFixture
 * deploys three databases, links the CA catalogue to the document store, installs the plugins
 * under Root/plugins and copies the program to ContentRoot. It then starts the program with
 * overrides passed as environment variables and waits until the management API shows all four
 * queues consumed. Tests publish messages through the fixture's own ServiceProvider, built from
 * the same appsettings.json plus the overrides, and poll databases, plugin folders or an HTTP
 * listener with Eventually until the program has acted. Dispose kills the process and removes the
 * vhost, the databases and the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Archive.BE;
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.BE.Notifications;
using Archive.BE.RequestModels;
using Archive.BL.NotificationLogic;
using Archive.DAL;
using Archive.DAL.DocumentRepository;
using Archive.DAL.UsersRepository;
using Archive.Enums.Policys;
using Archive.Logger.TimeTracer;
using Archive.Services.MessageBroker;
using Archive.Services.RabbitMq;
using Archive.Tests.Migrator;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NortaVio.DbMigrator;
using Npgsql;
using RabbitMQ.Client;
using static Archive.Enums.DocumentEnums;

namespace Archive.Tests.Consumer;

// The consumer service (018) run as its own program: `-c <content root>` with its shipped appsettings.json, the settings that differ
// here (fresh databases, own vhost) given as environment variables, the program copied there and the stand-in plugins laid out in ../plugins by stubs/plugins/install.sh.
public sealed class ConsumerServiceFixture : IDisposable
{
    /// <summary>
    /// The separator at the end of the base directory is trimmed so that Parent climbs real
    /// folders.
    /// </summary>
    private static readonly DirectoryInfo TestBin = new(AppContext.BaseDirectory.TrimEnd('/'));
    /// <summary>
    /// Five levels up from the test bin folder is the repository root.
    /// </summary>
    public static readonly string Repo = TestBin.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
    /// <summary>
    /// The program is taken from the build folder whose name matches the one above the test bin, so
    /// both sides come from the same build.
    /// </summary>
    public static readonly string Program = Path.Combine(Repo, "018_NortaVioArchiveConsumerService", "bin", TestBin.Parent!.Name, "net10.0", "NortaVio.Archive.Consumer.Service.dll");

    /// <summary>
    /// One random id names the vhost and all three databases, so separate fixtures never share
    /// them.
    /// </summary>
    private readonly string _id = Guid.NewGuid().ToString("N");
    public readonly string Root = Path.Combine(Path.GetTempPath(), "consumer_" + Guid.NewGuid().ToString("N"));
    public string ContentRoot => Path.Combine(Root, "consumer");
    public string Vhost => "consumer_" + _id;
    public string CatalogueDb => "csca_" + _id;
    public string StoreDb => "csst_" + _id;
    public readonly Dictionary<string, string> Settings;
    public readonly ServiceProvider Services;
    private readonly Process _program;
    private readonly string _programCopy;

    /// <summary>
    /// A single client is shared by every fixture, and the static constructor sets its Basic
    /// authorization once.
    /// </summary>
    public static readonly HttpClient Management = new() { BaseAddress = new Uri("http://127.0.0.1:15672/api/") };

    static ConsumerServiceFixture() =>
        Management.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("guest:guest")));

    public ConsumerServiceFixture()
    {
        // The main database, the CA catalogue and the document store are each deployed from their
        // own database project.
        TestSettings.Deploy("cs_" + _id);
        TestSettings.Deploy(CatalogueDb, "Archive.Database.Ca.PostgreSql");
        TestSettings.Deploy(StoreDb, "Archive.Database.Ca.DocumentStore.PostgreSql");
        // The active document database of the CA catalogue, as the admin API registers it.
        var store = TestSettings.PostgresServer + ";Database=" + StoreDb;
        // The same _id goes into the store's configuration row and the catalogue's link row, tying
        // the two together, and the link carries the store's connection string with availability
        // 1.
        Sql(StoreDb, "INSERT INTO configuration (database_id) VALUES (@p0)", _id);
        Sql(CatalogueDb, "INSERT INTO db_links (database_id, connection_string, availability, \"from\") VALUES (@p0, @p1, 1, now())", _id, store);

        TestSettings.CreateVhost(Vhost);

        // The install script puts the plugins into Root/plugins, which is ../plugins as seen from
        // ContentRoot. A non-zero exit fails the fixture.
        var install = Process.Start("bash", [Path.Combine(Repo, "stubs", "plugins", "install.sh"), Path.Combine(Root, "plugins")])!;
        install.WaitForExit();
        Assert.Equal(0, install.ExitCode);
        _programCopy = TestSettings.CopyProgram(Program, ContentRoot);

        Settings = new()
        {
            ["ConnectionStrings:DefaultConnection"] = TestSettings.PostgresServer + ";Database=cs_" + _id,
            ["ArchiveCa:ConnectionStrings:DatabaseCatalogue"] = TestSettings.PostgresServer + ";Database=" + CatalogueDb,
            ["RabbitMq:VirtualHost"] = Vhost,
        };
        // Four consumer entries are pointed at the test vhost, matching the count of queues
        // AllQueuesConsumed waits for.
        for (var i = 0; i < 4; i++)
            Settings[$"RabbitMq:Consumers:{i}:VirtualHost"] = Vhost;

        // The producing side: the DAL and the legacy queue publisher on the program's own settings.
        var config = new ConfigurationBuilder().AddJsonFile(Path.Combine(ContentRoot, "appsettings.json")).AddInMemoryCollection(Settings!).Build();
        var services = new ServiceCollection().AddLogging().UseTimeTracer(config).AddRabbitMqLegacy(config);
        Services = services.AddDal(config, CertificateRepositoryType.Admin).BuildServiceProvider();

        _program = Start(Settings, out var output);
        var started = Stopwatch.StartNew();
        // Polls every half second until every queue has a consumer. The Assert fails with the
        // program's output if the process exits or 60 seconds pass first.
        while (!AllQueuesConsumed().Result)
        {
            Assert.False(_program.HasExited || started.Elapsed > TimeSpan.FromSeconds(60), "The consumer service did not start: " + output);
            Thread.Sleep(500);
        }
    }

    public Process Start(Dictionary<string, string> settings, out StringBuilder output)
    {
        // Each key becomes an environment variable with its colons replaced by double underscores,
        // the form .NET configuration reads back as nested keys.
        var start = new ProcessStartInfo("dotnet", [_programCopy, "-c", ContentRoot]) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var (key, value) in settings)
            start.Environment[key.Replace(":", "__")] = value;
        var process = Process.Start(start)!;
        // Both output streams go to one builder, which is locked because the two handlers can run
        // on different threads.
        var text = output = new StringBuilder();
        process.OutputDataReceived += (_, e) => { lock (text) text.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (text) text.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }

    public async Task<bool> AllQueuesConsumed()
    {
        var queues = JsonNode.Parse(await Management.GetStringAsync("queues/" + Vhost))!.AsArray();
        // True only when the vhost has exactly four queues and each has exactly one consumer. A
        // queue whose consumers field is missing counts as not consumed.
        return queues.Count == 4 && queues.All(q => (int?)q!["consumers"] == 1);
    }

    /// <summary>
    /// Calls read every 300 ms until done holds or 30 seconds pass, and then returns the last value
    /// even if it is not done. Exceptions are swallowed until 30 seconds have passed and propagate
    /// after that.
    /// </summary>
    public static async Task<T> Eventually<T>(Func<Task<T>> read, Func<T, bool> done)
    {
        var started = Stopwatch.StartNew();
        while (true)
        {
            try
            {
                var value = await read();
                if (done(value) || started.Elapsed > TimeSpan.FromSeconds(30))
                    return value;
            }
            catch when (started.Elapsed < TimeSpan.FromSeconds(30)) { }
            await Task.Delay(300);
        }
    }

    /// <summary>
    /// Values bind to parameters named p0, p1 and so on, in the order given. The result is the
    /// first column of the first row.
    /// </summary>
    public static object? Sql(string database, string sql, params object[] values)
    {
        using var connection = new NpgsqlConnection(TestSettings.PostgresServer + ";Database=" + database);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        for (var i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("p" + i, values[i]);
        return command.ExecuteScalar();
    }

    public void Dispose()
    {
        // Kill(true) also ends the process's child processes before the vhost, databases and
        // folder are removed.
        _program.Kill(true);
        _program.WaitForExit();
        Services.Dispose();
        Management.DeleteAsync("vhosts/" + Vhost).Wait();
        foreach (var db in new[] { "cs_" + _id, CatalogueDb, StoreDb })
            MigratorTests.DropDatabase(db);
        Directory.Delete(Root, true);
    }
}

public class ConsumerServiceTests(ConsumerServiceFixture service) : IClassFixture<ConsumerServiceFixture>
{
    private T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

    private void Send(Archive.Services.MessageBroker.Common.IQueueMessage message) => service.Services.GetRequiredService<IQueueService>().Send(message);

    /// <summary>
    /// Creates a storage, a source system with read and write claims on it and an optional
    /// notification address, and a container in that storage, all directly through the DAL. Returns
    /// the three ids.
    /// </summary>
    private async Task<(int storage, int sourceSystem, Guid container)> AddContainerAsync(string notificationAddress = null)
    {
        using var scope = service.Services.CreateScope();
        var users = Get<IUserRepository>(scope);
        var storage = await users.AddStorageAsync(new Storage { Name = "st" });
        var sourceSystem = await users.AddSourceSystemAsync(new SourceSystem
        {
            Name = "ss" + Guid.NewGuid().ToString("N"),
            NotificationAddress = notificationAddress,
            Certificate = new Certificate(Guid.NewGuid().ToString("N"), null, [1]),
            StorageClaims = [new StorageClaims { Storage = new StorageQuickLook { Id = storage }, Claims = [ClaimEnum.Read, ClaimEnum.Write] }]
        });
        var container = new Container
        {
            Id = Guid.NewGuid(), Name = "c", Storage = new StorageQuickLook { Id = storage }, SourceSystem = new SourceSystemQuickLook { Id = sourceSystem },
            SaveType = ContainerSaveType.InformationSystem, ArchiveUntilDate = DateTime.Now.AddYears(1), SignatureUpdateDate = DateTime.Now.AddDays(5),
            Signatures = [[1]], Hashes = [[2]], Metadata = []
        };
        await Get<IContainerRepository>(scope).AddContainerAsync(container);
        return (storage, sourceSystem, container.Id);
    }

    [Fact]
    public async Task Start_ConnectsEveryConsumer_AndInitialisesTheSanPlugin()
    {
        Assert.True(await service.AllQueuesConsumed());
        // The SAN plugin's folder under Root/plugins shows that the program initialised the plugin
        // on start.
        Assert.True(Directory.Exists(Path.Combine(service.Root, "plugins", "san")));
    }

    [Fact]
    public async Task Document_IsSavedIntoTheActiveCaDocumentDatabase()
    {
        var id = Guid.NewGuid();
        Send(new SaveDocumentRequestQueueMessage(new SaveDocumentRequest(id, [7, 8, 9])));

        // The catalogue row is written last, after the document itself.
        var linked = await ConsumerServiceFixture.Eventually(() => Task.FromResult(ConsumerServiceFixture.Sql(service.CatalogueDb,
            "SELECT count(*) FROM document_databases WHERE document_id = @p0", id.ToString())), x => 1L.Equals(x));
        Assert.Equal(1L, linked);
        // Once the link exists, the same content is read back from the store database by the
        // document id.
        Assert.Equal(new byte[] { 7, 8, 9 }, ConsumerServiceFixture.Sql(service.StoreDb, "SELECT content FROM document_infos WHERE id = @p0", id.ToString()));
    }

    [Fact]
    public async Task Notification_IsPostedToTheSourceSystem_AndResentAfterAFailure()
    {
        // Port 0 lets the OS pick a free port. The TcpListener is stopped again so that
        // HttpListener can bind that port.
        var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var address = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/notify/";
        port.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(address);
        listener.Start();
        var (_, sourceSystem, container) = await AddContainerAsync(address);

        Send(new NotificationQueueMessage<StatusNotification> { Message = new StatusNotification(container, ContainerStatus.Enhanced), UserId = sourceSystem });

        var bodies = new List<string>();
        // The first delivery is answered with 500 and the second with 200, so the arrival of a
        // second request proves the resend. Each wait times out after 30 seconds.
        foreach (var status in new[] { 500, 200 })
        {
            var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(30));
            bodies.Add(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
            context.Response.StatusCode = status;
            context.Response.Close();
        }
        // Both bodies must be identical JSON carrying the container id and the status as its
        // integer value.
        Assert.All(bodies, body => Assert.Equal($"{{\"containerId\":\"{container}\",\"newStatus\":{(int)ContainerStatus.Enhanced}}}", body));
    }

    [Fact]
    public async Task Signature_ReachesTheSanConnectorPlugin()
    {
        var id = Guid.NewGuid();
        Send(new ContainerQueueMessage(id, [new Archive.BE.Signature.Signature { Raw = [1, 2, 3] }], ContainerStatus.Enhanced));

        // The SAN plugin writes one JSON file per container id into its folder.
        var file = Path.Combine(service.Root, "plugins", "san", id + ".json");
        var json = await ConsumerServiceFixture.Eventually(() => Task.FromResult(File.Exists(file) ? File.ReadAllText(file) : null), x => x is not null);
        Assert.Equal("AQID", (string)JsonNode.Parse(json!)!["Signatures"]![0]!["Raw"]!);
        Assert.Equal((int)ContainerStatus.Enhanced, (int)JsonNode.Parse(json!)!["Status"]!);
    }

    [Fact]
    public async Task ReportRequest_GetsItsDataComputed()
    {
        var (storage, _, _) = await AddContainerAsync();
        var request = new ReportRequest { Id = Guid.NewGuid(), StorageIds = [storage], Created = DateTimeOffset.UtcNow, Status = ReportStatus.InProgress, AlignedFinalDate = DateTimeOffset.UtcNow.AddDays(1) };
        using (var scope = service.Services.CreateScope())
        {
            // The request row and its initial data are stored first, and the queue message carries
            // only the id.
            await Get<IReportRepository>(scope).SaveReportRequestAsync(request, default);
            await Get<IReportRepository>(scope).InitReportDataAsync(request, default);
        }

        Send(new ReportRequestQueueMessage { Id = request.Id.ToString() });

        var status = await ConsumerServiceFixture.Eventually(async () =>
        {
            using var scope = service.Services.CreateScope();
            return (await Get<IReportRepository>(scope).GetReportRequestAsync(request.Id.ToString(), default)).Status;
        }, x => x == ReportStatus.Ready);
        Assert.Equal(ReportStatus.Ready, status);
        using var read = service.Services.CreateScope();
        // A Total of 1 counts the single container added to this new storage.
        Assert.Equal(1, (await Get<IReportRepository>(read).GetReportDataAsync(request.Id.ToString(), default)).Data.Total);
    }

    [Fact]
    public async Task DocumentNamingAPlugin_IsKeptByTheStoragePlugin_LoadedFromPluginConfig()
    {
        var id = Guid.NewGuid();
        // The folder name is passed with its spaces as given. The storage plugin keeps the content
        // as a file, and external_path holds its path under plugins/storage.
        Send(new SaveDocumentRequestQueueMessage(new SaveDocumentRequest(id, [4, 5], " Folder ")));

        var externalPath = await ConsumerServiceFixture.Eventually(() => Task.FromResult(ConsumerServiceFixture.Sql(service.StoreDb,
            "SELECT external_path FROM document_infos WHERE id = @p0", id.ToString())), x => x is not null);
        Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(service.Root, "plugins", "storage", (string)externalPath!)));
    }

    private sealed class TestMessage(string exchange) : Archive.Services.MessageBroker.Common.IQueueMessage
    {
        public string GetQueue() => exchange + ".queue";
        public string GetExchange() => exchange;
    }

    // A declaration the broker refuses closes the cached channel; the next send opens a new one.
    [Fact]
    public void Send_AfterTheBrokerClosedTheChannel_PublishesOnANewOne()
    {
        using var connection = new ConnectionFactory { HostName = "127.0.0.1", VirtualHost = service.Vhost }.CreateConnection();
        using var channel = connection.CreateModel();
        // The exchange is declared as fanout beforehand, so the send's own declaration of the same
        // name is refused. The send's exception is ignored, and the sleep leaves time for the
        // closed channel to be noticed.
        channel.ExchangeDeclare("test.fanout.exchange", "fanout");
        try { Send(new TestMessage("test.fanout.exchange")); } catch { }
        Thread.Sleep(1000);

        Send(new TestMessage("test.reopened.exchange"));
        // BasicGet with auto-ack is polled on the test's own channel until the message appears.
        Assert.NotNull(ConsumerServiceFixture.Eventually(() => Task.FromResult(channel.BasicGet("test.reopened.exchange.queue", true)), x => x != null).Result);
    }

    [Fact]
    public void UnknownConsumerType_StopsTheStart_WithItsError()
    {
        // Giving the first consumer the type Archiver must stop the program with a non-zero exit
        // and an error naming that value.
        var settings = new Dictionary<string, string>(service.Settings) { ["RabbitMq:Consumers:0:Type"] = "Archiver" };
        using var program = service.Start(settings, out var output);

        Assert.True(program.WaitForExit(60_000));
        // The second WaitForExit, without a timeout, also waits until the redirected output has
        // been read into output.
        program.WaitForExit();
        Assert.NotEqual(0, program.ExitCode);
        Assert.Contains("Invalid value for parameter Type: \"Archiver\"", output.ToString());
    }
}
