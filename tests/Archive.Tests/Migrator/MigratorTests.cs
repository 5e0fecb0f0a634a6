/*
 * Runs the migrator on throwaway PostgreSQL databases, using this test assembly as its migration
 * package. Exec and DropDatabase are shared with the other database tests. The tests cover
 * creating, recreating and upgrading a database, checksum failure after a function is altered and
 * repair afterwards, and refusal by a version monitor. They also cover a name containing dollar
 * signs, cleanup after a failing baseline, retrying after a failed login, and the inspector's
 * baseline check. Each database name is unique and is dropped in finally.
 */
using NortaVio.DbMigrator;
using Npgsql;

// The test assembly itself is the tiny migration package: Migrator/Package/{bl_0000,sc_0001,bl_last}.sql.
[assembly: MigrationPackage]

namespace Archive.Tests.Migrator;

public class MigratorTests
{
    /// <summary>
    /// Loads the package from this assembly, which the attribute above marks as one.
    /// </summary>
    private static readonly MigrationPackage Package = new(typeof(MigratorTests).Assembly);

    /// <summary>
    /// Opens a new connection to the named database on each call; several statements separated by
    /// semicolons run as one command.
    /// </summary>
    internal static void Exec(string database, string sql)
    {
        using var connection = new NpgsqlConnection(TestSettings.PostgresServer + ";Database=" + database);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        command.ExecuteNonQuery();
    }

    internal static void DropDatabase(string name)
    {
        // Pooled connections from this process would keep the database in use, so pools are
        // cleared first. WITH (FORCE) ends any other sessions, and IF EXISTS makes dropping a
        // never-created database harmless.
        NpgsqlConnection.ClearAllPools();
        Exec("postgres", $"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)");
    }

    [Fact]
    public void Deploy_CreateNew_ChecksumsPass_FailAfterAlteration_PassAfterRepair_VersionChecked()
    {
        var db = "mig_" + Guid.NewGuid().ToString("N");
        try
        {
            // The routine connects to the postgres database and is given the target name
            // separately, so it can create and drop the target.
            using var routine = new PgsqlRoutine(TestSettings.PostgresServer + ";Database=postgres", db);
            using var migrator = new NortaVio.DbMigrator.Migrator(routine);
            migrator.Deploy(Package, DeployMode.CreateNew);
            migrator.Deploy(Package, DeployMode.CreateNew); // over the existing one: drops and recreates it
            migrator.Deploy(Package, DeployMode.UpgradeExisting);

            // Redefining a function in the deployed database changes its checksum, so the next
            // upgrade refuses the database.
            Exec(db, "CREATE OR REPLACE FUNCTION parent_count() RETURNS bigint LANGUAGE sql AS $$ SELECT 0::bigint $$");
            var ex = Assert.Throws<DatabaseIncompatibleException>(() => migrator.Deploy(Package, DeployMode.UpgradeExisting));
            // The message names functions as the kind of object that no longer matches.
            Assert.Contains("функций", ex.Message);

            // Connect opens a connection for the block, and repair followed by verify must pass
            // inside it.
            using (routine.Connect())
            {
                migrator.RepairDatabaseChecksums();
                migrator.VerifyDatabaseChecksums();
                Assert.Equal(1, routine.ReadDatabaseVersion());
            }

            // A version monitor refuses the version-1 database when it is opened.
            using (var direct = new PgsqlRoutine(TestSettings.PostgresServer + ";Database=" + db, db))
            using (new DbVersionMonitor(direct, new DbVersionVerifier([5])))
                Assert.Throws<IntegrityException>(() => direct.Connect());
        }
        finally
        {
            DropDatabase(db);
        }
    }

    [Fact]
    public void Deploy_CreateNewOverExisting_NameWithDollars()
    {
        // The name contains $$, PostgreSQL's dollar-quote delimiter, and create, drop and recreate
        // must all still go through.
        var db = "mig_$$" + Guid.NewGuid().ToString("N");
        try
        {
            using var routine = new PgsqlRoutine(TestSettings.PostgresServer + ";Database=postgres", db);
            using var migrator = new NortaVio.DbMigrator.Migrator(routine);
            migrator.Deploy(Package, DeployMode.CreateNew);
            migrator.Deploy(Package, DeployMode.CreateNew); // drops the database of that very name first
        }
        finally
        {
            DropDatabase(db);
        }
    }

    [Fact]
    public void Deploy_CreateNew_FailingBaseline_LeavesNoDatabase()
    {
        var db = "mig_" + Guid.NewGuid().ToString("N");
        try
        {
            using var routine = new TableTakenRoutine(TestSettings.PostgresServer + ";Database=postgres", db);
            using var migrator = new NortaVio.DbMigrator.Migrator(routine);
            // ThrowsAny accepts PostgresException or any type derived from it.
            Assert.ThrowsAny<PostgresException>(() => migrator.Deploy(Package, DeployMode.CreateNew));

            // After the failed baseline, the target database must no longer exist.
            using (routine.Connect())
                Assert.False(routine.IsTargetDatabaseExists());
        }
        finally
        {
            DropDatabase(db);
        }
    }

    // Creates the database with the baseline's first table already in it, so that the baseline fails.
    private sealed class TableTakenRoutine(string connectionString, string database) : PgsqlRoutine(connectionString, database)
    {
        /// <summary>
        /// The base call creates the database, and the table is then added through a separate
        /// connection to it.
        /// </summary>
        public override void CreateTargetDatabase()
        {
            base.CreateTargetDatabase();
            Exec(DatabaseName, "CREATE TABLE parent (id integer)");
        }
    }

    [Fact]
    public void Connect_AfterFailedLogin_CanBeRetried()
    {
        using var routine = new PgsqlRoutine(TestSettings.PostgresServer + ";Password=wrong;Database=postgres", "postgres");
        Assert.Throws<PostgresException>(() => routine.Connect());
        // A second attempt fails the same way, so the first failure leaves the routine able to try
        // again.
        Assert.Throws<PostgresException>(() => routine.Connect());
    }

    [Fact]
    public void InspectorIntegrity_LastBaselineEqualsUpgradedBaseline()
    {
        var db = "mig_" + Guid.NewGuid().ToString("N");
        try
        {
            using var routine = new PgsqlRoutine(TestSettings.PostgresServer + ";Database=postgres", db);
            new InspectorIntegrity(routine).Check(Package);

            // The check must leave no target database behind.
            using (routine.Connect())
                Assert.False(routine.IsTargetDatabaseExists());
        }
        finally
        {
            DropDatabase(db);
        }
    }
}
