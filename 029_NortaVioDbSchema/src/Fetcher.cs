/*
 * Reads one schema of the current database from the information_schema views through Dapper and
 * builds the Schema, Table, Column and key object tree that the comparers consume. Fetch and
 * FetchAsync follow the same order. They find the schema row and list its base tables. Then, per
 * table, they load columns, the primary key and its columns, unique keys and their columns, and
 * foreign keys with their columns and referenced constraint. Each private Get method only builds a
 * parameterized CommandDefinition, and the public methods run them one at a time. So a table with
 * a primary key, one unique key and two foreign keys costs ten queries, on top of the two for the
 * schema and the table list.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Dapper;

namespace NortaVio.DbSchema
{
    /// <summary>Загрузчик описания БД из системного каталога СУБД.</summary>
    public class Fetcher : IFetcher
    {
        /// <inheritDoc />
        public Schema Fetch(DbConnection connection, String schemaName)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            // DbConnection.Database gives the current database name, which every query uses as the
            // catalog filter, so the connection must already point at the database being read.
            var catalogName = connection.Database;

            // Dapper's MatchNamesWithUnderscores lets snake_case result columns such as
            // column_name fill PascalCase properties such as ColumnName. It is a static setting,
            // so it also changes mapping for every other Dapper call in the process.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
            // QueryFirstOrDefault yields null when no row matches the catalog and schema name,
            // which becomes the exception below. The result carries only SchemaName; the tables
            // are loaded next.
            var schema = connection.QueryFirstOrDefault<Schema>(GetSchema(catalogName, schemaName, CancellationToken.None));
            if (schema == null)
                throw new InvalidOperationException($"Схема '{schemaName}' не найдена.");

            // Tables are added before the loop because every later query is keyed by a table name
            // from this list.
            schema.Tables.AddRange(connection.Query<Table>(GetTables(catalogName, schemaName, CancellationToken.None)));
            foreach (var table in schema.Tables)
            {
                // Columns are appended in whatever order the server returns them, since the query
                // has no ORDER BY.
                table.Columns.AddRange(connection.Query<Column>(GetColumns(catalogName, schemaName, table.TableName, CancellationToken.None)));
                // QuerySingleOrDefault gives null for a table without a primary key and throws if
                // more than one row comes back. The key's columns are queried only when a key
                // exists, by its constraint name.
                table.PrimaryKey = connection.QuerySingleOrDefault<PrimaryKey>(GetPrimaryKey(catalogName, schemaName, table.TableName, CancellationToken.None));
                if (table.PrimaryKey != null)
                    table.PrimaryKey.KeyColumns.AddRange(connection.Query<KeyColumn>(GetKeyColumns(catalogName, schemaName, table.TableName, table.PrimaryKey.ConstraintName, CancellationToken.None)));
                // Unique keys and foreign keys are first loaded as bare constraint names; each one
                // then gets its own key_column_usage query by that name.
                table.UniqueKeys.AddRange(connection.Query<UniqueKey>(GetUniqueKeys(catalogName, schemaName, table.TableName, CancellationToken.None)));
                foreach (var uniqueKey in table.UniqueKeys)
                    uniqueKey.KeyColumns.AddRange(connection.Query<KeyColumn>(GetUniqueKeyColumns(catalogName, schemaName, table.TableName, uniqueKey.ConstraintName, CancellationToken.None)));
                table.ForeignKeys.AddRange(connection.Query<ForeignKey>(GetForeignKeys(catalogName, schemaName, table.TableName, CancellationToken.None)));
                foreach (var foreignKey in table.ForeignKeys)
                {
                    foreignKey.KeyColumns.AddRange(connection.Query<KeyColumn>(GetForeignKeyColumns(catalogName, schemaName, table.TableName, foreignKey.ConstraintName, CancellationToken.None)));
                    // QuerySingle throws unless the join yields exactly one row for the referenced
                    // constraint, and such a failure aborts the whole fetch.
                    foreignKey.Unique = connection.QuerySingle<ForeignKeyUnique>(GetForeignKeyUnique(catalogName, schemaName, foreignKey.ConstraintName, CancellationToken.None));
                }
            }

            return schema;
        }

        /// <inheritDoc />
        public async Task<Schema> FetchAsync(DbConnection connection, String schemaName, CancellationToken cancellationToken)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            var catalogName = connection.Database;

            DefaultTypeMap.MatchNamesWithUnderscores = true;
            // Each query is awaited before the next is issued, so commands never overlap on the
            // one connection. The caller's token goes into every CommandDefinition.
            var schema = await connection.QueryFirstOrDefaultAsync<Schema>(GetSchema(catalogName, schemaName, cancellationToken)).ConfigureAwait(false);
            if (schema == null)
                throw new InvalidOperationException($"Схема '{schemaName}' не найдена.");

            schema.Tables.AddRange(await connection.QueryAsync<Table>(GetTables(catalogName, schemaName, cancellationToken)).ConfigureAwait(false));
            // Mirrors the synchronous loop step for step. Any change to the loading order or to
            // which keys are read must be made in both methods for their results to stay
            // identical.
            foreach (var table in schema.Tables)
            {
                table.Columns.AddRange(await connection.QueryAsync<Column>(GetColumns(catalogName, schemaName, table.TableName, cancellationToken)).ConfigureAwait(false));
                table.PrimaryKey = await connection.QuerySingleOrDefaultAsync<PrimaryKey>(GetPrimaryKey(catalogName, schemaName, table.TableName, cancellationToken)).ConfigureAwait(false);
                if (table.PrimaryKey != null)
                    table.PrimaryKey.KeyColumns.AddRange(await connection.QueryAsync<KeyColumn>(GetKeyColumns(catalogName, schemaName, table.TableName, table.PrimaryKey.ConstraintName, cancellationToken)).ConfigureAwait(false));
                table.UniqueKeys.AddRange(await connection.QueryAsync<UniqueKey>(GetUniqueKeys(catalogName, schemaName, table.TableName, cancellationToken)).ConfigureAwait(false));
                foreach (var uniqueKey in table.UniqueKeys)
                    uniqueKey.KeyColumns.AddRange(await connection.QueryAsync<KeyColumn>(GetUniqueKeyColumns(catalogName, schemaName, table.TableName, uniqueKey.ConstraintName, cancellationToken)).ConfigureAwait(false));
                table.ForeignKeys.AddRange(await connection.QueryAsync<ForeignKey>(GetForeignKeys(catalogName, schemaName, table.TableName, cancellationToken)).ConfigureAwait(false));
                foreach (var foreignKey in table.ForeignKeys)
                {
                    foreignKey.KeyColumns.AddRange(await connection.QueryAsync<KeyColumn>(GetForeignKeyColumns(catalogName, schemaName, table.TableName, foreignKey.ConstraintName, cancellationToken)).ConfigureAwait(false));
                    // As in Fetch, QuerySingleAsync fails the whole call when the
                    // referenced-constraint join does not yield exactly one row.
                    foreignKey.Unique = await connection.QuerySingleAsync<ForeignKeyUnique>(GetForeignKeyUnique(catalogName, schemaName, foreignKey.ConstraintName, cancellationToken)).ConfigureAwait(false);
                }
            }

            return schema;
        }

        private static CommandDefinition GetSchema(String catalogName, String schemaName, CancellationToken cancellationToken)
        {
            const String commandText = "SELECT schema_name FROM information_schema.schemata WHERE catalog_name = @catalogName AND schema_name = @schemaName";
            var commandParameters = new
            {
                catalogName,
                schemaName
            };

            return new CommandDefinition(commandText, commandParameters, cancellationToken: cancellationToken);
        }

        private static CommandDefinition GetTables(String catalogName, String schemaName, CancellationToken cancellationToken)
        {
            // table_type = 'BASE TABLE' keeps views out of the table list.
            const String commandText = "SELECT table_name FROM information_schema.tables WHERE table_catalog = @catalogName AND table_schema = @schemaName AND table_type = 'BASE TABLE'";
            var commandParameters = new
            {
                catalogName,
                schemaName
            };

            return new CommandDefinition(commandText, commandParameters, cancellationToken: cancellationToken);
        }

        private static CommandDefinition GetColumns(String catalogName, String schemaName, String tableName, CancellationToken cancellationToken)
        {
            // In information_schema the length, precision, scale and datetime precision columns
            // are null for types they don't apply to, which is why the matching Column properties
            // are nullable.
            const String commandText = "SELECT column_name, column_default, is_nullable, data_type, character_maximum_length, numeric_precision, numeric_precision_radix, numeric_scale, datetime_precision FROM information_schema.columns WHERE table_catalog = @catalogName AND table_schema = @schemaName AND table_name = @tableName";
            var commandParameters = new
            {
                catalogName,
                schemaName,
                tableName
            };

            return new CommandDefinition(commandText, commandParameters, cancellationToken: cancellationToken);
        }

        private static CommandDefinition GetPrimaryKey(String catalogName, String schemaName, String tableName, CancellationToken cancellationToken)
        {
            // A table has at most one PRIMARY KEY constraint, which is what the callers'
            // QuerySingleOrDefault expects.
            const String commandText = "SELECT constraint_name FROM information_schema.table_constraints WHERE table_catalog = @catalogName AND table_schema = @schemaName AND table_name = @tableName AND constraint_type = 'PRIMARY KEY'";
            var commandParameters = new
            {
                catalogName,
                schemaName,
                tableName
            };

            return new CommandDefinition(commandText, commandParameters, cancellationToken: cancellationToken);
        }

        private static CommandDefinition GetKeyColumns(String catalogName, String schemaName, String tableName, String constraintName, CancellationToken cancellationToken)
        {
            // ordinal_position is the column's position within the key, starting at 1. Key
            // comparison requires it to match, so a key on (a, b) differs from one on (b, a).
            const String commandText = "SELECT column_name, ordinal_position FROM information_schema.key_column_usage WHERE table_catalog = @catalogName AND table_schema = @schemaName AND table_name = @tableName AND constraint_name = @constraintName";
            var commandParameters = new
            {
                catalogName,
                schemaName,
                tableName,
                constraintName
            };

            return new CommandDefinition(commandText, commandParameters, cancellationToken: cancellationToken);
        }

        private static CommandDefinition GetUniqueKeys(String catalogName, String schemaName, String tableName, CancellationToken cancellationToken)
        {
            // This has the same shape as the primary key lookup but uses constraint_type 'UNIQUE',
            // so a table may return any number of rows.
            const String commandText = "SELECT constraint_name FROM information_schema.table_constraints WHERE table_catalog = @catalogName AND table_schema = @schemaName AND table_name = @tableName AND constraint_type = 'UNIQUE'";
            var commandParameters = new
            {
                catalogName,
                schemaName,
                tableName
            };

            return new CommandDefinition(commandText, commandParameters, cancellationToken: cancellationToken);
        }

        private static CommandDefinition GetUniqueKeyColumns(String catalogName, String schemaName, String tableName, String constraintName, CancellationToken cancellationToken)
        {
            // The text is identical to the primary key column query; only the constraint name
            // bound to it differs.
            const String commandText = "SELECT column_name, ordinal_position FROM information_schema.key_column_usage WHERE table_catalog = @catalogName AND table_schema = @schemaName AND table_name = @tableName AND constraint_name = @constraintName";
            var commandParameters = new
            {
                catalogName,
                schemaName,
                tableName,
                constraintName
            };

            return new CommandDefinition(commandText, commandParameters, cancellationToken: cancellationToken);
        }

        private static CommandDefinition GetForeignKeys(String catalogName, String schemaName, String tableName, CancellationToken cancellationToken)
        {
            // These are the foreign key constraints of this table only; the table each one
            // references is resolved later by GetForeignKeyUnique.
            const String commandText = "SELECT constraint_name FROM information_schema.table_constraints WHERE table_catalog = @catalogName AND table_schema = @schemaName AND table_name = @tableName AND constraint_type = 'FOREIGN KEY'";
            var commandParameters = new
            {
                catalogName,
                schemaName,
                tableName
            };

            return new CommandDefinition(commandText, commandParameters, cancellationToken: cancellationToken);
        }

        private static CommandDefinition GetForeignKeyColumns(String catalogName, String schemaName, String tableName, String constraintName, CancellationToken cancellationToken)
        {
            // For a foreign key, key_column_usage lists the referencing columns of this table, not
            // those of the referenced table.
            const String commandText = "SELECT column_name, ordinal_position FROM information_schema.key_column_usage WHERE table_catalog = @catalogName AND table_schema = @schemaName AND table_name = @tableName AND constraint_name = @constraintName";
            var commandParameters = new
            {
                catalogName,
                schemaName,
                tableName,
                constraintName
            };

            return new CommandDefinition(commandText, commandParameters, cancellationToken: cancellationToken);
        }

        private static CommandDefinition GetForeignKeyUnique(String catalogName, String schemaName, String constraintName, CancellationToken cancellationToken)
        {
            // referential_constraints is joined to the table_constraints row of the referenced
            // unique constraint, which yields the referenced table. The catalog and schema filters
            // apply to the foreign key side (r), together with constraint_name, so the referenced
            // table may live in another schema.
            const String commandText = "SELECT t.table_schema, t.table_name, r.unique_constraint_name, r.update_rule, r.delete_rule FROM information_schema.table_constraints as t INNER JOIN information_schema.referential_constraints as r ON t.constraint_catalog = r.unique_constraint_catalog AND t.constraint_schema = r.unique_constraint_schema AND t.constraint_name = r.unique_constraint_name WHERE r.constraint_catalog =  @catalogName AND r.constraint_schema =  @schemaName AND r.constraint_name = @constraintName";
            // Unlike the other lookups, no table name is bound; the row is chosen by catalog,
            // schema and constraint name alone.
            var commandParameters = new
            {
                catalogName,
                schemaName,
                constraintName
            };

            return new CommandDefinition(commandText, commandParameters, cancellationToken: cancellationToken);
        }
    }
}
