/*
 * Drives the admin API end to end through the shared AdminApiHost fixture. Each test signs its
 * requests with the fixture's System or Superuser certificate through api.Send and unwraps the
 * answer with api.Data, which is given the expected status code where it is not the default. The
 * report test also does the consumer's part by hand, in the RabbitMQ virtual host and through the
 * host's own service provider. The log test builds its own LogsHost with edited settings. Several
 * tests poll in bounded loops, because the log sinks and the management API publish their data
 * with a delay.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Archive.DAL;
using Microsoft.Extensions.DependencyInjection;
using RabbitMQ.Client;

namespace Archive.Tests.AdminApi;

// Reports (RabbitMQ), options/OCSP, the CA module switched off, logs (Elasticsearch and Manticore stand-ins) and queue monitoring
// (RabbitMQ management API) through the admin API.
public class ServiceApiTests(AdminApiHost api) : IClassFixture<AdminApiHost>
{
    [Fact]
    public async Task Reports_CreateQueuedCalculatedListedDataCsvDestroyed()
    {
        // Creating a report answers 201 with the new report id as a string. Its final date is the
        // current time in Unix seconds, and its only storage is the fixture's.
        var id = (string)await api.Data(api.Send(api.System, HttpMethod.Post, "api/reports/create",
            new { storageIds = new[] { api.StorageId }, finalDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }), HttpStatusCode.Created);

        // The queued request is taken off archive.reports.requests.queue and calculated as the report consumer does.
        using (var connection = new ConnectionFactory { HostName = "127.0.0.1", VirtualHost = api.Vhost }.CreateConnection())
        using (var channel = connection.CreateModel())
        {
            BasicGetResult message;
            // Messages that belong to other requests are nacked with requeue, so they stay in the
            // queue. The loop ends on a match, or when BasicGet returns null on an empty queue,
            // which the NotNull assertion below then fails.
            while ((message = channel.BasicGet("archive.reports.requests.queue", false)) != null && !Encoding.UTF8.GetString(message.Body.Span).Contains(id))
                channel.BasicNack(message.DeliveryTag, false, true);
            Assert.NotNull(message);
            // Acking removes the matched request from the queue for good before it is calculated
            // directly.
            channel.BasicAck(message.DeliveryTag, false);
        }
        // The repository comes from its own scope, which the using disposes right after the
        // calculation. Only after that can the list, data and CSV routes see the computed report.
        using (var scope = api.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<IReportRepository>().CalculateAsync(id, CancellationToken.None);

        var list = await api.Data(api.Send(api.System, HttpMethod.Post, "api/reports", new { page = 1, amount = 10 }));
        Assert.Contains(list["reports"].AsArray(), x => (string)x["id"] == id);
        Assert.NotNull(await api.Data(api.Send(api.System, HttpMethod.Get, $"api/reports/{id}/data")));
        // The CSV route answers with text rather than the JSON that api.Data unwraps, so its body
        // is read raw.
        using (var csv = await api.Send(api.System, HttpMethod.Get, $"api/reports/{id}/data/csv"))
            Assert.Contains("main", await csv.Content.ReadAsStringAsync());
        // Deleting the report needs the superuser certificate and answers 204.
        await api.Data(api.Send(api.Superuser, HttpMethod.Delete, $"api/reports/destroy/{id}"), HttpStatusCode.NoContent);
    }

    [Fact]
    public async Task Options_ModulesVersionPlugins_OcspAddUpdateDelete()
    {
        // This host runs with the CA module off, so the modules route reports archiveCa as false
        // and the CA plugin list is empty.
        Assert.False((bool)(await api.Data(api.Send(api.System, HttpMethod.Get, "api/options/modules")))["archiveCa"]);
        await api.Data(api.Send(api.System, HttpMethod.Get, "api/options/version"));
        Assert.Empty((await api.Data(api.Send(api.System, HttpMethod.Get, "api/options/plugins/ca"))).AsArray());

        // Creating an OCSP entry answers 201 with its id, which the later update, bulk update and
        // delete use.
        var id = (string)await api.Data(api.Send(api.Superuser, HttpMethod.Post, "api/options/ocsp",
            new { issuerCn = "Test CA", ocspUrl = "http://127.0.0.1:8777/ocsp", tspUrl = "http://127.0.0.1:8777/tsp", priority = 1 }), HttpStatusCode.Created);
        Assert.Contains("8777/tsp", (await api.Data(api.Send(api.Superuser, HttpMethod.Get, "api/options/ocsp"))).ToJsonString());
        // An empty TSP address clears the stored one.
        await api.Data(api.Send(api.Superuser, HttpMethod.Put, "api/options/ocsp", new { id, issuerCn = "Test CA", ocspUrl = "http://127.0.0.1:8778/ocsp", tspUrl = "" }), HttpStatusCode.NoContent);
        // The bulk update names only the issuer and the priority. The assertions after it check
        // that the OCSP address from the single update survives it, and that the cleared TSP
        // address stays cleared.
        await api.Data(api.Send(api.Superuser, HttpMethod.Put, "api/options/ocsp/bulk", new[] { new { id, issuerCn = "Test CA", priority = 2 } }), HttpStatusCode.NoContent);
        var all = (await api.Data(api.Send(api.Superuser, HttpMethod.Get, "api/options/ocsp"))).ToJsonString();
        Assert.Contains("http://127.0.0.1:8778/ocsp", all);
        Assert.DoesNotContain("8777/tsp", all);
        // Every update in a bulk request goes to the entry with its id, two of them to the same entry as well.
        var other = (string)await api.Data(api.Send(api.Superuser, HttpMethod.Post, "api/options/ocsp",
            new { issuerCn = "Other CA", ocspUrl = "http://127.0.0.1:8779/ocsp", priority = 1 }), HttpStatusCode.Created);
        // For each id the later of its two updates wins. The entry named by id should end with
        // priority 8 and the other with 10, as the Single lookups below check.
        await api.Data(api.Send(api.Superuser, HttpMethod.Put, "api/options/ocsp/bulk",
            new[] { new { id, priority = 7 }, new { id, priority = 8 }, new { id = other, priority = 9 }, new { id = other, priority = 10 } }), HttpStatusCode.NoContent);
        // The OCSP listing nests services under issuers under an outer array, so it is flattened
        // twice before the entries are looked up by id.
        var services = (await api.Data(api.Send(api.Superuser, HttpMethod.Get, "api/options/ocsp"))).AsArray()
            .SelectMany(u => u["issuers"].AsArray()).SelectMany(i => i["services"].AsArray()).ToList();
        Assert.Equal([8, 10], new[] { id, other }.Select(x => (int)services.Single(s => (string)s["id"] == x)["priority"]));
        await api.Data(api.Send(api.Superuser, HttpMethod.Delete, $"api/options/ocsp/id/{other}"), HttpStatusCode.NoContent);
        await api.Data(api.Send(api.Superuser, HttpMethod.Delete, $"api/options/ocsp/id/{id}"), HttpStatusCode.NoContent);
        // After both deletes, no entry carries the 8778 address from the update.
        Assert.DoesNotContain("8778", (await api.Data(api.Send(api.Superuser, HttpMethod.Get, "api/options/ocsp"))).ToJsonString());
    }

    [Fact]
    public async Task CaModuleOff_AnswersNotAvailable()
    {
        using var response = await api.Send(api.Superuser, HttpMethod.Get, "api/ca/databases");
        // With the module off, the CA databases route answers 400 with CaNotAvailable in its body.
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("CaNotAvailable", await response.Content.ReadAsStringAsync());
    }

    // The admin API as shipped writes its records to Elasticsearch (archive.web-*); switched to Manticore, to the table
    // named by ManticoreSearch:IndexName. Either way api/logs finds them by a container id it logged.
    [Theory]
    [InlineData("Elasticsearch")]
    [InlineData("ManticoreSearch")]
    public async Task Logs_OwnRecordsFoundByContainerId(string store)
    {
        // A fresh table name per run keeps records from earlier runs out of the Manticore query.
        var table = "test_logs_" + Guid.NewGuid().ToString("N");
        using var host = new LogsHost(settings =>
        {
            // The Elasticsearch case keeps the shipped settings unchanged.
            if (store == "Elasticsearch")
                return;
            settings["General"]!["LoggingService"] = store;
            settings["ManticoreSearch"]!["IndexName"] = table;
            // Index 1 of Serilog's Using and WriteTo arrays is replaced, so the second shipped
            // sink is swapped for the Manticore one writing to the same table as the API reads.
            settings["Serilog"]!["Using"]![1] = "Serilog.Sinks.ManticoreSearch";
            settings["Serilog"]!["WriteTo"]![1] = JsonNode.Parse($$"""{ "Name": "ManticoreSearch", "Args": { "basePath": "http://127.0.0.1:9308", "indexName": "{{table}}" } }""");
        });
        var document = Encoding.UTF8.GetBytes("logged");
        // Uploading a signed document makes the API log the creation of a container, and that
        // container's id is what the log query filters on.
        var form = ContainerApiTests.Form("logged", document, ContainerApiTests.Sign(document));
        form.Add(new StringContent(host.StorageId.ToString()), "StorageId");
        var id = (Guid)await host.Data(host.Send(host.System, HttpMethod.Post, "api/document/content", form), HttpStatusCode.Created);

        // The sinks send their batches every two seconds.
        var query = $"api/logs?LogIndex=archive.web-*&ContainerId={id}";
        var logs = new JsonArray();
        // Up to 20 polls half a second apart, about ten seconds in all, span several sink batches.
        // The loop stops as soon as any record comes back.
        for (var i = 0; i < 20 && logs.Count == 0; i++)
        {
            await Task.Delay(500);
            logs = (await host.Data(host.Send(host.Superuser, HttpMethod.Get, query + "&LogLevel=Information"))).AsArray();
        }
        // The record is matched by its message template rather than its rendered text, so the
        // container id inside it does not matter.
        Assert.Contains(logs, x => (string)x["messageTemplate"] == "Создан контейнер с идентификатором {@containerId}.");
        // Another level, or a period before it, leaves it out.
        Assert.Empty((await host.Data(host.Send(host.Superuser, HttpMethod.Get, query + "&LogLevel=Error"))).AsArray());
        // DateTo set to one day ago ends the period before the record was written.
        Assert.Empty((await host.Data(host.Send(host.Superuser, HttpMethod.Get, query + "&DateTo=" + DateTime.Now.AddDays(-1).ToString("s")))).AsArray());
        using var forbidden = await host.Send(host.System, HttpMethod.Get, "api/logs");
        // The System certificate is not a superuser's, so the logs route refuses it with 403
        // rather than 401.
        Assert.Equal(HttpStatusCode.Forbidden, forbidden.StatusCode);
    }

    /// <summary>
    /// LogsHost gives each theory case a host of its own whose settings pass through edit. The null
    /// first argument goes to AdminApiHost as is.
    /// </summary>
    private sealed class LogsHost(Action<JsonNode> edit) : AdminApiHost(null, edit);

    [Fact]
    public async Task QueueStatus_FromRabbitMqManagement()
    {
        // Declaring the durable queue makes it exist in the fixture's vhost; the connection is
        // closed right after.
        using (var connection = new ConnectionFactory { HostName = "127.0.0.1", VirtualHost = api.Vhost }.CreateConnection())
        using (var channel = connection.CreateModel())
            channel.QueueDeclare("archive.notifications.queue", true, false, false);
        // The management API lists a new queue only after its next statistics round.
        var name = "Очередь уведомлений об изменении статуса документов";
        // The expected name is the display name the monitoring route gives this queue. Polling for
        // up to 30 seconds waits out the statistics round.
        var statuses = await api.Data(api.Send(api.System, HttpMethod.Get, "api/monitoring/queuestatus"));
        for (var i = 0; i < 30 && !statuses.AsArray().Any(x => (string)x["queueName"] == name); i++)
        {
            await Task.Delay(1000);
            statuses = await api.Data(api.Send(api.System, HttpMethod.Get, "api/monitoring/queuestatus"));
        }
        Assert.Contains(statuses.AsArray(), x => (string)x["queueName"] == name);
    }
}
