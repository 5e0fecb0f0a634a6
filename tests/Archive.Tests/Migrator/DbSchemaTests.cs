/*
 * Reads PostgreSQL schemas with Fetcher in a throwaway database and compares them with
 * SchemaEqualityComparer. The first test builds two schemas from the same DDL. It then alters one
 * to check that a dropped primary key and a changed column type are reported and named in Message.
 * The second test checks where a foreign key to another schema points.
 */
using NortaVio.DbSchema;
using NortaVio.DbSchema.Comparers;
using Npgsql;

namespace Archive.Tests.Migrator;

public class DbSchemaTests
{
    [Fact]
    public void Fetch_TwoSchemas_EqualThenDifferent()
    {
        var db = "schema_" + Guid.NewGuid().ToString("N");
        // Created through the postgres database, under the quoted name that DropDatabase removes
        // in finally.
        MigratorTests.Exec("postgres", $"CREATE DATABASE \"{db}\"");
        try
        {
            // Both schemas get identical DDL, so they differ only in schema name.
            foreach (var s in new[] { "s1", "s2" })
                MigratorTests.Exec(db, $"CREATE SCHEMA {s}; CREATE TABLE {s}.parent (id integer PRIMARY KEY, code varchar(10) UNIQUE);"
                    + $"CREATE TABLE {s}.child (id integer CONSTRAINT child_pk PRIMARY KEY, parent_id integer NOT NULL REFERENCES {s}.parent (id) ON DELETE CASCADE, note text)");

            using var connection = new NpgsqlConnection(TestSettings.PostgresServer + ";Database=" + db);
            connection.Open();
            var fetcher = new Fetcher();
            var s1 = fetcher.Fetch(connection, "s1");
            Assert.Equal(new[] { "child", "parent" }, s1.Tables.Select(t => t.TableName).OrderBy(n => n));
            Assert.True(new SchemaEqualityComparer(ComparisonMode.IgnoreSchemaName).Equals(s1, fetcher.Fetch(connection, "s2")));
            // The default mode also compares schema names, so s1 and s2 are unequal here.
            Assert.False(new SchemaEqualityComparer().Equals(s1, fetcher.Fetch(connection, "s2")));

            MigratorTests.Exec(db, "ALTER TABLE s2.child DROP CONSTRAINT child_pk");
            var comparer = new SchemaEqualityComparer(ComparisonMode.IgnoreSchemaName);
            // The arguments are in the reverse order of the comparisons above.
            Assert.False(comparer.Equals(fetcher.Fetch(connection, "s2"), s1));
            Assert.Contains("child_pk", comparer.Message);

            // Restores the same primary key and changes note from text to varchar(20), leaving the
            // column type as the only difference.
            MigratorTests.Exec(db, "ALTER TABLE s2.child ADD CONSTRAINT child_pk PRIMARY KEY (id), ALTER COLUMN note TYPE varchar(20)");
            comparer = new SchemaEqualityComparer(ComparisonMode.IgnoreSchemaName);
            Assert.False(comparer.Equals(fetcher.Fetch(connection, "s2"), s1));
            Assert.Contains("note", comparer.Message);
        }
        finally
        {
            MigratorTests.DropDatabase(db);
        }
    }

    [Fact]
    public void Fetch_ForeignKeyToAnotherSchema()
    {
        var db = "schema_" + Guid.NewGuid().ToString("N");
        MigratorTests.Exec("postgres", $"CREATE DATABASE \"{db}\"");
        try
        {
            MigratorTests.Exec(db, "CREATE SCHEMA s0; CREATE TABLE s0.parent (id integer PRIMARY KEY);"
                + "CREATE SCHEMA s1; CREATE TABLE s1.child (id integer PRIMARY KEY, parent_id integer REFERENCES s0.parent (id))");

            using var connection = new NpgsqlConnection(TestSettings.PostgresServer + ";Database=" + db);
            connection.Open();
            // s1 holds one table with one foreign key; Unique describes the key it references,
            // which lives in s0.
            var unique = new Fetcher().Fetch(connection, "s1").Tables.Single().ForeignKeys.Single().Unique;
            Assert.Equal(("s0", "parent"), (unique.TableSchema, unique.TableName));
        }
        finally
        {
            MigratorTests.DropDatabase(db);
        }
    }
}
