/*
 * Compares the schema deployed from the PostgreSQL package with the one EF Core creates from
 * ArchiveDbContext, each in its own throwaway database. Both are fetched from the public schema
 * without the dbversion table and compared with the default comparer. The rows of three dictionary
 * tables are then compared as one aggregated string.
 */
using Archive.Configuration.Options;
using Archive.DAL.Base;
using Archive.DAL.Base.Config;
using Archive.Tests.Migrator;
using Microsoft.EntityFrameworkCore;
using NortaVio.DbSchema;
using NortaVio.DbSchema.Comparers;
using Npgsql;

namespace Archive.Tests.Schema;

// The Archive.Database.PostgreSql package against the model ArchiveDbContext maps.
public class ArchiveSchemaTests
{
    /// <summary>
    /// Each row becomes its table tag, id, label and description run together, joined by '|' in tag
    /// and id order; the tag keeps equal ids from different tables apart. A row with a NULL part
    /// becomes NULL under ||, and string_agg skips it.
    /// </summary>
    private const string Dictionaries =
        "SELECT string_agg(t || id || label || description, '|' ORDER BY t, id) FROM (" +
        "SELECT 'c' t, * FROM dictionary_claims UNION ALL SELECT 's', * FROM dictionary_save_types " +
        "UNION ALL SELECT 'd', * FROM dictionary_document_statuses) x";

    private static T Scalar<T>(string database, string sql)
    {
        using var connection = new NpgsqlConnection(TestSettings.PostgresServer + ";Database=" + database);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        // With no rows the aggregate is NULL, so ExecuteScalar returns DBNull and the cast to
        // string throws.
        return (T)command.ExecuteScalar();
    }

    private static NortaVio.DbSchema.Schema Fetch(string database)
    {
        using var connection = new NpgsqlConnection(TestSettings.PostgresServer + ";Database=" + database);
        connection.Open();
        var schema = new Fetcher().Fetch(connection, "public");
        // dbversion is matched case-insensitively and removed, so it is left out of the
        // comparison.
        schema.Tables.RemoveAll(t => t.TableName.Equals("dbversion", StringComparison.OrdinalIgnoreCase));
        return schema;
    }

    [Fact]
    public void Package_MatchesArchiveDbContext_AndItsDictionaries()
    {
        var db = "arch_" + Guid.NewGuid().ToString("N");
        var efDb = "archef_" + Guid.NewGuid().ToString("N");
        try
        {
            TestSettings.Deploy(db);

            MigratorTests.Exec("postgres", $"CREATE DATABASE \"{efDb}\"");
            var options = new DbContextOptionsBuilder<ArchiveDbContext>();
            new PostgreSqlConfig().UseDb(options, TestSettings.PostgresServer + ";Database=" + efDb);
            // EnsureCreated builds the model's tables directly, without migrations.
            using (var context = new ArchiveDbContext(options.Options, new GeneralOptions { DatabaseProvider = "PostgreSql" }))
                context.Database.EnsureCreated();

            var comparer = new SchemaEqualityComparer();
            // comparer.Message serves as the failure text when the schemas differ.
            Assert.True(comparer.Equals(Fetch(db), Fetch(efDb)), comparer.Message);
            Assert.Equal(Scalar<string>(efDb, Dictionaries), Scalar<string>(db, Dictionaries));
        }
        finally
        {
            MigratorTests.DropDatabase(db);
            MigratorTests.DropDatabase(efDb);
        }
    }
}
