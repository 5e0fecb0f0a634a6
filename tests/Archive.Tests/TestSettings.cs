using System.Reflection;
using Archive.DAL;
using Archive.Logger.TimeTracer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NortaVio.DbMigrator;

namespace Archive.Tests;

// Where the tests find the local servers that .ci/run starts, and how they make their databases.
public static class TestSettings
{
    public const string PostgresServer = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";

    /// <summary>Creates the database db from a migration package of the test output folder.</summary>
    public static void Deploy(string db, string package = "Archive.Database.PostgreSql")
    {
        using var routine = new PgsqlRoutine(PostgresServer + ";Database=postgres", db);
        using var migrator = new NortaVio.DbMigrator.Migrator(routine);
        migrator.Deploy(new MigrationPackage(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, package + ".dll"))), DeployMode.CreateNew);
    }

    /// <summary>Makes the RabbitMQ vhost, with every right for guest, through the management API.</summary>
    public static void CreateVhost(string vhost)
    {
        var management = Consumer.ConsumerServiceFixture.Management;
        management.PutAsync("vhosts/" + vhost, null).Result.EnsureSuccessStatusCode();
        management.PutAsync($"permissions/{vhost}/guest", new StringContent("{\"configure\":\".*\",\"write\":\".*\",\"read\":\".*\"}", System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
    }

    /// <summary>Copies a program's build output into dir, so that it finds its plugins in dir/../plugins; gives the copy's path.</summary>
    public static string CopyProgram(string program, string dir)
    {
        var from = Path.GetDirectoryName(program)!;
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(dir, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            File.Copy(file, to);
        }
        return Path.Combine(dir, Path.GetFileName(program));
    }

    /// <summary>Logging, the time tracer and the DAL as AddDal wires them for the admin API, on database db.</summary>
    public static IServiceCollection DalServices(string db)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:DefaultConnection"] = PostgresServer + ";Database=" + db,
            ["General:DatabaseProvider"] = "PostgreSql"
        }).Build();
        return new ServiceCollection().AddLogging().UseTimeTracer(config).AddDal(config, CertificateRepositoryType.Admin);
    }
}
