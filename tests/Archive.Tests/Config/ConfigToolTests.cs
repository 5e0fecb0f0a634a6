/*
 * Tests the Archive.Config command-line tool by invoking its assembly's entry point in-process
 * through Run, which captures stdout and stderr and reads Environment.ExitCode. One test lays out
 * two apps' shipped appsettings.json files in folders beside the test bin and checks the set, get
 * and unset verbs against them. The other tests run the migrate and set verbs against PostgreSQL
 * and Manticore.
 */
using Archive.Config.Options;
using Npgsql;

namespace Archive.Tests.Config;

// Runs Archive.Config's Main in-process; the tool's folder is this test's bin folder, so the apps are laid out beside it.
public class ConfigToolTests
{
    private static (int Code, string Out, string Err) Run(params string[] args)
    {
        // The console writers and the exit code are swapped here and restored in finally, so a
        // failing call leaves the test process's console and exit code as they were. ExitCode is
        // reset first because it is how the result of Main is read.
        var (stdout, stderr) = (new StringWriter(), new StringWriter());
        var (oldOut, oldErr) = (Console.Out, Console.Error);
        Console.SetOut(stdout);
        Console.SetError(stderr);
        Environment.ExitCode = 0;
        try
        {
            // The entry point is found through a type from the tool's assembly. args is wrapped in
            // an array because Main takes a single string[] parameter.
            typeof(SetOptions).Assembly.EntryPoint!.Invoke(null, [args]);
            return (Environment.ExitCode, stdout.ToString(), stderr.ToString());
        }
        finally
        {
            Console.SetOut(oldOut);
            Console.SetError(oldErr);
            Environment.ExitCode = 0;
        }
    }

    [Fact]
    public void SetGetUnset_EditTheAppsBesideTheTool()
    {
        // Laid out with the settings that 022 and 026 ship.
        var apps = new[] { "admin-api", "signature-updater" }
            .Select(a => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", a))).ToArray();
        string[] shipped = ["022_ArchiveAdminApi", "026_ArchiveSignUpdaterService"];
        for (var i = 0; i < apps.Length; i++)
        {
            Directory.CreateDirectory(apps[i]);
            // Each shipped settings file is copied from its project folder, one level above
            // ProgramDir, into the app folder beside the tool.
            File.Copy(Path.Combine(AdminApi.AdminApiHost.ProgramDir, "..", shipped[i], "appsettings.json"), Path.Combine(apps[i], "appsettings.json"));
        }
        try
        {
            const string cs = "Host=127.0.0.1;Database=archive;Username=u;Password=p";
            // Set without an app name writes the connection string into both apps, and get prints
            // one line per app, prefixed by its folder name.
            Assert.Equal(0, Run("set", "--connection-string", cs).Code);
            var got = Run("get", "--connection-string");
            Assert.Contains($"admin-api: {cs}", got.Out);
            Assert.Contains($"signature-updater: {cs}", got.Out);

            Assert.Equal(0, Run("set", "--mime", "--type", "application/zip", "--header", "504b0304").Code);
            // The header is stored in upper case although it was given in lower case.
            Assert.Contains("504B0304", File.ReadAllText(Path.Combine(apps[0], "appsettings.json")));
            Assert.Equal(0, Run("unset", "--mime", "--header", "504b0304").Code);

            var json = File.ReadAllText(Path.Combine(apps[0], "appsettings.json"));
            Assert.DoesNotContain("504B0304", json);
            // Unset removes only the MIME entry, and the connection string key stays.
            Assert.Contains("DefaultConnection", json);

            // set edits the keys a program's settings hold and creates none: the updater reads no log level.
            Assert.Equal(0, Run("set", "--loglevel", "Warning").Code);
            Assert.Contains("Warning", File.ReadAllText(Path.Combine(apps[0], "appsettings.json")));
            Assert.DoesNotContain("LogLevel", File.ReadAllText(Path.Combine(apps[1], "appsettings.json")));
        }
        finally
        {
            foreach (var dir in apps) Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void MigrateDatabase_CreatesThenUpgradesOnPostgreSql()
    {
        // Twelve random hex characters give a fresh database name on each run.
        var target = "cfg_" + Guid.NewGuid().ToString("N")[..12];
        var cs = TestSettings.PostgresServer + ";Database=postgres";
        try
        {
            var created = Run("migrate", "--database", "--database-provider", "PostgreSql", "--mode", "create",
                "--connection-string", cs, "--target", target);
            // The tool's stderr is the assertion message, so a failing migration shows its own
            // error.
            Assert.True(created.Code == 0, created.Err);

            var upgraded = Run("migrate", "--database", "--database-provider", "PostgreSql", "--mode", "upgrade",
                "--connection-string", cs, "--target", target);
            Assert.True(upgraded.Code == 0, upgraded.Err);

            // A thumbprint of 40 a's is written as a superuser into the migrated database, with
            // the provider given in lower case this time.
            var superuser = Run("set", "--superuser", "--thumbprint", new string('a', 40), "--database-provider", "postgresql",
                "--connection-string", TestSettings.PostgresServer + ";Database=" + target);
            Assert.True(superuser.Code == 0, superuser.Err);
        }
        finally
        {
            // Pooled connections are cleared before the drop, and FORCE ends any connection still
            // open to the target.
            NpgsqlConnection.ClearAllPools();
            using var connection = new NpgsqlConnection(cs);
            connection.Open();
            using var drop = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{target}\" WITH (FORCE)", connection);
            drop.ExecuteNonQuery();
        }
    }

    [Fact]
    public void MigrateManticore_CreatesTheLogTable()
    {
        var result = Run("migrate", "--manticore", "--url", "http://127.0.0.1:9308", "--index", "archive_logs");
        Assert.True(result.Code == 0, result.Err);
    }

    [Fact]
    public void MigrateDatabase_UnknownProviderFails()
    {
        // MsSql is not a provider the tool accepts, so it exits non-zero and writes its error to
        // stderr.
        var result = Run("migrate", "--database", "--database-provider", "MsSql", "--mode", "create",
            "--connection-string", "Server=x");
        Assert.NotEqual(0, result.Code);
        Assert.Contains("Неизвестный провайдер", result.Err);
    }
}
