/*
 * Runs one end-to-end test on an admin host with the CA module on. The catalogue database is
 * deployed by the base constructor, and the document-store database right after it. Both are
 * dropped only after the base teardown has stopped the host. The test links the store through the
 * API and uploads a signed document as the source system. It then writes the document's bytes into
 * the CA store through the host's own services and reads them back over HTTP.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Archive.BE.RequestModels;
using Archive.BL.Ca.Documents;
using Archive.Tests.Migrator;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.Tests.AdminApi;

// The admin API with the CA module on: a catalogue database and one document database, both deployed from their packages.
public sealed class CaAdminApiHost : AdminApiHost
{
    /// <summary>
    /// Static because the base-constructor call names it and instance members cannot be used in
    /// that call, so the name is fixed once per test process.
    /// </summary>
    public static readonly string CatalogueDb = "adminapi_ca_" + Guid.NewGuid().ToString("N");
    public readonly string StoreDb = "adminapi_store_" + Guid.NewGuid().ToString("N");

    public CaAdminApiHost() : base(CatalogueDb) => Deploy(StoreDb, "Archive.Database.Ca.DocumentStore.PostgreSql");

    public override void Dispose()
    {
        base.Dispose();
        MigratorTests.DropDatabase(CatalogueDb);
        MigratorTests.DropDatabase(StoreDb);
    }
}

// CA document databases list/add/update, and a document saved to the CA store (as the CA consumer does) read back.
public class CaApiTests(CaAdminApiHost api) : IClassFixture<CaAdminApiHost>
{
    [Fact]
    public async Task CaDatabases_AndDocumentContentAndZip()
    {
        var store = TestSettings.PostgresServer + ";Database=" + api.StoreDb;
        // The connection string travels in the query string, and the reply's data is the new
        // link's id. The update, the listing and the forbidden call below all reuse that id.
        var dbId = (int)await api.Data(api.Send(api.Superuser, HttpMethod.Post, "api/ca/databases/active?connectionString=" + Uri.EscapeDataString(store)));
        await api.Data(api.Send(api.Superuser, HttpMethod.Put, "api/ca/databases", new { id = dbId, connectionString = store }), HttpStatusCode.NoContent);
        Assert.Contains((await api.Data(api.Send(api.Superuser, HttpMethod.Get, "api/ca/databases"))).AsArray(), x => (int)x["id"] == dbId);
        // Only a superuser changes a database link; an error that nothing handles is answered without its own text.
        await api.Data(api.Send(api.System, HttpMethod.Put, "api/ca/databases", new { id = dbId, connectionString = store }), HttpStatusCode.Forbidden);
        // Read without Data, because the error text sits in errorDescription beside data rather
        // than inside it. An unknown key in the connection string is enough to make the call fail.
        using (var failed = await api.Send(api.Superuser, HttpMethod.Post, "api/ca/databases/active?connectionString=" + Uri.EscapeDataString("Host=127.0.0.1;Bogus=1")))
        {
            Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
            Assert.Equal("Внутренняя ошибка сервера.", (string)JsonNode.Parse(await failed.Content.ReadAsStringAsync())["errorDescription"]);
        }

        var document = Encoding.UTF8.GetBytes("kept by the CA");
        var form = ContainerApiTests.Form("ca document", document, ContainerApiTests.Sign(document));
        form.Add(new StringContent(api.StorageId.ToString()), "StorageId");
        var id = (Guid)await api.Data(api.Send(api.System, HttpMethod.Post, "api/document/content", form), HttpStatusCode.Created);
        // ActivatorUtilities builds the saver from the scope's services, so it uses the CA
        // configuration the running host was given. The scope is disposed once the save has
        // completed.
        using (var scope = api.Services.CreateScope())
            await ActivatorUtilities.CreateInstance<ArchiveCaDocumentSaver>(scope.ServiceProvider).SaveAsync(new SaveDocumentRequest(id, document, null));

        using var content = await api.Send(api.System, HttpMethod.Get, $"api/ca/documents/{id}/content");
        Assert.Equal(document, await content.Content.ReadAsByteArrayAsync());
        using var zipResponse = await api.Send(api.System, HttpMethod.Get, $"api/ca/{id}");
        using var zip = new ZipArchive(await zipResponse.Content.ReadAsStreamAsync());
        Assert.Equal(2, zip.Entries.Count);
    }
}
