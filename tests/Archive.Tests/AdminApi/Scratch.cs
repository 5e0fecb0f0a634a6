using System.Text;
namespace Archive.Tests.AdminApi;
public class ScratchTests(AdminApiHost api) : IClassFixture<AdminApiHost>
{
    [Fact]
    public async Task Dump()
    {
        var t = typeof(ContainerApiTests).GetMethod("Create", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var c = new ContainerApiTests(api);
        var document = Encoding.UTF8.GetBytes("dump doc");
        var id = await (Task<Guid>)t.Invoke(c, ["dump", document, 2]);
        var sb = new StringBuilder();
        foreach (var p in new[] { $"api/document/{id}", $"api/document/{id}/history", $"api/document/{id}/status", "api/search/byhash?hash=" + Convert.ToHexString(Archive.Cryptography.CryptoServives.GostHash.Compute(document)).ToLower() })
        {
            using var r = await api.Send(api.System, HttpMethod.Get, p);
            sb.AppendLine(p + " " + r.StatusCode + " " + await r.Content.ReadAsStringAsync());
        }
        Assert.Fail(sb.ToString());
    }
}
