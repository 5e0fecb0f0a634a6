/*
 * Tests the user side of the admin API through the shared AdminApiHost fixture, where the client
 * certificate decides who is calling. System is a source system, Superuser is a superuser, and
 * unknown or missing certificates get 401. Two tests write a settings folder with
 * AdminApiHost.WriteSettings against the fixture's database and then run the program itself. One
 * runs it as a child process that serves HTTP, the other calls Program.Main with command-line
 * verbs, whose effects are checked over HTTP and through IUserRepository. Each temporary folder is
 * deleted in a finally block.
 */
using System.Diagnostics;
using System.Net;
using Archive.AdminApi;
using Archive.DAL.UsersRepository;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.Tests.AdminApi;

// Start, authentication, users/storages/source systems, superusers and the command-line verbs of the admin API.
public class UserApiTests(AdminApiHost api) : IClassFixture<AdminApiHost>
{
    [Fact]
    public async Task Run_StartsWithShippedSettings_SwaggerAnswers()
    {
        var dir = Directory.CreateTempSubdirectory("adminapi-run").FullName;
        // WriteSettings returns the base URL the child process will listen on, and the connection
        // string points the process at the fixture's database.
        var url = AdminApiHost.WriteSettings(dir, TestSettings.PostgresServer + ";Database=" + api.Db);
        var dll = Path.Combine(AppContext.BaseDirectory, "Archive.AdminApi.dll");
        // The run verb with -c starts the program on the settings just written. Its stdout is
        // redirected so its output stays out of the test run's.
        using var process = Process.Start(new ProcessStartInfo("dotnet", ["exec", dll, "run", "-c", dir]) { RedirectStandardOutput = true });
        try
        {
            using var http = new HttpClient();
            string swagger = null;
            // Up to 60 attempts half a second apart while the process starts. A refused connection
            // throws HttpRequestException and is retried, and swagger stays null if no attempt
            // succeeds.
            for (var i = 0; i < 60 && swagger == null; i++)
            {
                try { swagger = await http.GetStringAsync(url + "swagger/v1/swagger.json"); }
                catch (HttpRequestException) { await Task.Delay(500); }
            }
            Assert.Contains("/api/user/storages", swagger);
        }
        finally
        {
            // Kill and WaitForExit run even when the assertion fails, so the process has ended
            // before its folder is deleted.
            process.Kill();
            process.WaitForExit();
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public async Task KnownCertificatesAdmitted_UnknownOrNoneGets401()
    {
        var me = await api.Data(api.Send(api.System, HttpMethod.Get, "api/user/current"));
        Assert.Equal("system", (string)me["sourceSystem"]["name"]);
        Assert.True((bool)(await api.Data(api.Send(api.Superuser, HttpMethod.Get, "api/user/current")))["isSuperUser"]);
        // A freshly made certificate that the archive does not know gets 401, and so does a
        // request sent without a certificate through the plain Http client.
        using var unknown = await api.Send(AdminApiHost.NewCertificate("CN=stranger"), HttpMethod.Get, "api/user/current");
        Assert.Equal(HttpStatusCode.Unauthorized, unknown.StatusCode);
        using var none = await api.Http.GetAsync("api/user/current");
        Assert.Equal(HttpStatusCode.Unauthorized, none.StatusCode);
    }

    [Fact]
    public async Task Storages_CreateListGetRenameDelete()
    {
        // Creating a storage answers 201 with its integer id.
        var id = (int)await api.Data(api.Send(api.Superuser, HttpMethod.Post, "api/user/storage", new { name = "second" }), HttpStatusCode.Created);
        await api.Data(api.Send(api.Superuser, HttpMethod.Put, $"api/user/storage/{id}", new { name = "renamed" }), HttpStatusCode.NoContent);
        var all = await api.Data(api.Send(api.Superuser, HttpMethod.Get, "api/user/storages"));
        Assert.Contains(all.AsArray(), s => (string)s["name"] == "renamed");
        var main = await api.Data(api.Send(api.System, HttpMethod.Get, $"api/user/storage/{api.StorageId}"));
        // The fixture's storage lists the system source system first among its claims.
        Assert.Equal("system", (string)main["sourceSystemClaims"][0]["sourceSystem"]["name"]);
        await api.Data(api.Send(api.Superuser, HttpMethod.Delete, $"api/user/storage/{id}"), HttpStatusCode.NoContent);
        Assert.DoesNotContain((await api.Data(api.Send(api.Superuser, HttpMethod.Get, "api/user/storages"))).AsArray(), s => (int)s["id"] == id);
    }

    [Fact]
    public async Task SourceSystems_CreateWithCertificateGetUpdateDelete()
    {
        var cert = AdminApiHost.NewCertificate("CN=partner");
        // The source system is created with the new certificate's raw bytes in Base64 and claims 1
        // and 5 on the fixture's storage. From then on that certificate authenticates by itself,
        // as the GET made with cert shows.
        var id = (int)await api.Data(api.Send(api.System, HttpMethod.Post, "api/user/sourcesystem", new
        {
            name = "partner", certificate = Convert.ToBase64String(cert.RawData),
            storageClaims = new[] { new { storageId = api.StorageId, claims = new[] { 1, 5 } } }
        }), HttpStatusCode.Created);
        await api.Data(api.Send(api.System, HttpMethod.Put, $"api/user/sourcesystem/{id}", new { name = "partner2" }), HttpStatusCode.NoContent);
        var got = await api.Data(api.Send(api.System, HttpMethod.Get, $"api/user/sourcesystem/{id}"));
        Assert.Equal("partner2", (string)got["name"]);
        Assert.NotNull(await api.Data(api.Send(cert, HttpMethod.Get, "api/user/sourcesystem")));
        // The count of 2 expects the fixture's own source system plus this one, so the other tests
        // of the class must leave no source systems behind.
        Assert.Equal(2, (await api.Data(api.Send(api.Superuser, HttpMethod.Get, "api/user/sourcesystems"))).AsArray().Count);
        // The delete takes a body listing storage ids. Once the source system is gone, its
        // certificate no longer authenticates.
        await api.Data(api.Send(api.System, HttpMethod.Delete, $"api/user/sourcesystem/{id}", new[] { api.StorageId }), HttpStatusCode.NoContent);
        using var gone = await api.Send(cert, HttpMethod.Get, "api/user/current");
        Assert.Equal(HttpStatusCode.Unauthorized, gone.StatusCode);
    }

    [Fact]
    public async Task SourceSystem_UpdatedWithItsOwnCertificate()
    {
        // Sending the source system's current certificate back must be accepted, and the system
        // must still sign in under the same name afterwards.
        await api.Data(api.Send(api.System, HttpMethod.Put, $"api/user/sourcesystem/{api.SystemId}",
            new { certificate = Convert.ToBase64String(api.System.RawData) }), HttpStatusCode.NoContent);
        Assert.Equal("system", (string)(await api.Data(api.Send(api.System, HttpMethod.Get, "api/user/current")))["sourceSystem"]["name"]);
    }

    [Fact]
    public async Task CommandLineSuperuser_ListedWithNotification_EditedAndRemoved()
    {
        var dir = Directory.CreateTempSubdirectory("adminapi-cli").FullName;
        AdminApiHost.WriteSettings(dir, TestSettings.PostgresServer + ";Database=" + api.Db);
        try
        {
            var second = AdminApiHost.NewCertificate("CN=second");
            // Program.Main runs the add verb in-process against the settings folder. The
            // thumbprint alone makes the new certificate a superuser, as the next request signed
            // with it shows.
            Program.Main(["add", "--type", "superuser", "--thumbprint", second.Thumbprint, "--name", "second", "-c", dir]);
            var listed = await api.Data(api.Send(second, HttpMethod.Get, "api/user/superusers"));
            var id = (int)listed.AsArray().Single(x => (string)x["name"] == "second")["id"];

            // Single assumes that adding the superuser left exactly one notification. The
            // notification names the thumbprint in lower case.
            var notification = (await api.Data(api.Send(api.Superuser, HttpMethod.Get, "api/user/superuser/notifications"))).AsArray().Single();
            Assert.Contains(second.Thumbprint.ToLower(), notification.ToJsonString());
            await api.Data(api.Send(api.Superuser, HttpMethod.Put, $"api/user/superuser/notifications/read/{notification["id"]}"), HttpStatusCode.NoContent);

            Program.Main(["edit", "--type", "superuser", "--id", id.ToString(), "--name", "renamed", "-c", dir]);
            using var scope = api.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<IUserRepository>();
            Assert.Equal("renamed", (await users.GetSuperuserAsync(id)).Name);
            var output = new StringWriter();
            var stdout = Console.Out;
            // Console output is captured to read what the list verb prints, and it is restored in
            // finally even if Main throws.
            Console.SetOut(output);
            try { Program.Main(["list", "--type", "superuser", "-c", dir]); }
            finally { Console.SetOut(stdout); }
            // The list verb prints the id, the lower-case thumbprint and the name, separated by
            // tabs.
            Assert.Contains($"{id}\t{second.Thumbprint.ToLower()}\trenamed", output.ToString());
            Program.Main(["remove", "--type", "superuser", "--id", id.ToString(), "-c", dir]);
            Assert.DoesNotContain(await users.GetSuperusersAsync(), x => x.Id == id);
            using var removed = await api.Send(second, HttpMethod.Get, "api/user/current");
            Assert.Equal(HttpStatusCode.Unauthorized, removed.StatusCode);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public async Task NonSuperuser_OnSuperuserRoute_Gets403()
    {
        // A known certificate without superuser rights gets 403 on a superuser route, unlike the
        // 401 for unknown certificates.
        using var response = await api.Send(api.System, HttpMethod.Get, "api/user/superusers");
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task Dictionaries()
    {
        // Each dictionary route named here must return a non-empty array.
        foreach (var name in new[] { "policys", "statuses", "savetypes", "logindexes", "dbavailabilitys", "signeddocuments" })
            Assert.NotEmpty((await api.Data(api.Send(api.System, HttpMethod.Get, "api/dictionary/" + name))).AsArray());
    }
}
