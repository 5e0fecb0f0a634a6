using System.Reflection;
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
}
