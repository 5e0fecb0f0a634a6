using Archive.Common.Utilities.Json;

namespace Archive.Tests.Foundation;

public class JsonFileEditorTests
{
    [Fact]
    public void SetGetUnset_OnARealFile()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, """{ "General": { "DatabaseProvider": "PostgreSql" }, "Mime": { "Headers": { "504B0304": "application/zip" } } }""");
        try
        {
            using (var editor = new JsonFileEditor(file))
            {
                editor.Set("General.DatabaseProvider", "Oracle");
                editor.Set("General.Missing", "ignored");
                editor.EnsureExists("LicenseConfiguration.Serial", "S");
                editor.EnsureExists("Mime.Headers", new Dictionary<string, string>());
                var headers = editor.GetOrDefault<Dictionary<string, string>>("mime.headers")!;
                Assert.True(headers.Remove("504B0304"));
                editor.Set("Mime.Headers", headers);
            }

            using var reread = new JsonFileEditor(file);
            Assert.Equal("Oracle", reread.GetOrDefault<string>("General.DatabaseProvider"));
            Assert.Null(reread.GetOrDefault<string>("General.Missing"));
            Assert.Equal("S", reread.GetOrDefault<string>("LicenseConfiguration.Serial"));
            Assert.Empty(reread.GetOrDefault<Dictionary<string, string>>("Mime.Headers")!);
        }
        finally
        {
            File.Delete(file);
        }
    }
}
