using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Archive.AdminApi;
using Archive.BE.Auth;
using Archive.DAL.UsersRepository;
using Archive.Enums.Policys;
using Archive.Logger.Extensions;
using Archive.Tests.Migrator;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NortaVio.DbMigrator;

namespace Archive.Tests.AdminApi;

// The admin API (022) built as RunOptions builds it (its Startup and DI) on 127.0.0.1, with its shipped appsettings.json
// pointed at a freshly deployed database and its own RabbitMQ vhost; a superuser and a source system (every claim on one storage but Administrator) are registered.
public class AdminApiHost : IDisposable
{
    public static readonly string ProgramDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../022_ArchiveAdminApi"));
    public readonly string Db = "adminapi_" + Guid.NewGuid().ToString("N");
    public readonly string Vhost = "adminapi_" + Guid.NewGuid().ToString("N");
    public readonly string ContentRoot = Directory.CreateTempSubdirectory("adminapi").FullName;
    public readonly X509Certificate2 Superuser = NewCertificate("CN=admin"), System = NewCertificate("CN=system");
    public readonly HttpClient Http = new();
    public int StorageId, SystemId;
    private readonly IHost _host;

    public AdminApiHost() : this(null)
    {
    }

    // With a CA catalogue database the CA module (ArchiveCa) is switched on; edit changes the shipped settings.
    protected AdminApiHost(string caCatalogueDb, Action<JsonNode> edit = null)
    {
        Deploy(Db, "Archive.Database.PostgreSql");
        if (caCatalogueDb != null)
            Deploy(caCatalogueDb, "Archive.Database.Ca.PostgreSql");
        TestSettings.CreateVhost(Vhost);
        var url = WriteSettings(ContentRoot, TestSettings.PostgresServer + ";Database=" + Db, settings =>
        {
            settings["RabbitMq"]!["VirtualHost"] = Vhost;
            edit?.Invoke(settings);
            if (caCatalogueDb == null)
                return;
            settings["ArchiveCa"]!["UseArchiveCa"] = true;
            settings["ArchiveCa"]!["ConnectionStrings"] = new JsonObject { ["DatabaseCatalogue"] = TestSettings.PostgresServer + ";Database=" + caCatalogueDb };
        });
        Http.BaseAddress = new Uri(url);

        _host = Host.CreateDefaultBuilder()
            .ConfigureLogging((context, builder) => builder.ClearProviders().AddArchiveLogging(context.Configuration))
            .UseContentRoot(ContentRoot)
            .UseSystemd()
            .ConfigureWebHostDefaults(x => x.UseStartup<Startup>())
            .Build();
        _host.Start();

        using var scope = Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<IUserRepository>();
        users.AddSuperuserAsync("admin", Superuser.Thumbprint.ToLower()).Wait();
        StorageId = users.AddStorageAsync(new Storage { Name = "main" }).Result;
        SystemId = users.AddSourceSystemAsync(new SourceSystem
        {
            Name = "system",
            NotificationAddress = "http://127.0.0.1:9/notify",
            Certificate = new Certificate(System.Thumbprint.ToLower(), null, System.RawData),
            StorageClaims = [new StorageClaims { Storage = new StorageQuickLook { Id = StorageId },
                Claims = [ClaimEnum.Read, ClaimEnum.Write, ClaimEnum.Edit, ClaimEnum.Delete, ClaimEnum.SignDelete, ClaimEnum.Download, ClaimEnum.Manage] }]
        }).Result;
    }

    public IServiceProvider Services => _host.Services;

    // The programs set Npgsql's legacy timestamp switch (PostgreSqlConfig) before their first database call; Npgsql reads
    // it once per process, so the test process sets it on load, before any test (deploys included) touches Npgsql.
    [ModuleInitializer]
    internal static void LegacyTimestamps() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

    // The shipped appsettings.json with the test database and a free port on 127.0.0.1; returns the base URL.
    public static string WriteSettings(string dir, string connectionString, Action<JsonNode> edit = null)
    {
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(ProgramDir, "appsettings.json")))!;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        settings["ConnectionStrings"]!["DefaultConnection"] = connectionString;
        settings["Kestrel"]!["Endpoints"]!["Http"]!["Url"] = url;
        edit?.Invoke(settings);
        File.WriteAllText(Path.Combine(dir, "appsettings.json"), settings.ToJsonString());
        return url;
    }

    public static void Deploy(string db, string package) => TestSettings.Deploy(db, package);

    public static X509Certificate2 NewCertificate(string subject) =>
        new CertificateRequest(subject, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30));

    // Sends a request with the caller's certificate as nginx forwards it: URL-encoded PEM in X-SSL-CERT.
    public Task<HttpResponseMessage> Send(X509Certificate2 caller, HttpMethod method, string path, HttpContent content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        request.Headers.Add("X-SSL-CERT", Uri.EscapeDataString(caller.ExportCertificatePem()));
        return Http.SendAsync(request);
    }

    public Task<HttpResponseMessage> Send(X509Certificate2 caller, HttpMethod method, string path, object json) =>
        Send(caller, method, path, JsonContent.Create(json));

    // The "data" of the {data, errorCode, errorDescription} envelope, after checking the status code.
    public async Task<JsonNode> Data(Task<HttpResponseMessage> call, HttpStatusCode expected = HttpStatusCode.OK)
    {
        using var response = await call;
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(expected == response.StatusCode, $"{response.StatusCode}: {body}");
        return body.Length == 0 ? null : JsonNode.Parse(body)?["data"];
    }

    public virtual void Dispose()
    {
        _host.StopAsync().Wait();
        _host.Dispose();
        Http.Dispose();
        Directory.Delete(ContentRoot, true);
        MigratorTests.DropDatabase(Db);
        Consumer.ConsumerServiceFixture.Management.DeleteAsync("vhosts/" + Vhost).Wait();
    }
}
