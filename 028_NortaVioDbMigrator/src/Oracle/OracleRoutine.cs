/*
 * Runs schema migrations against Oracle for the shared migrator. It opens its own connection,
 * checks for the target schema and creates it as a user, switches the session to it, runs scripts
 * embedded in the assembly's migration package, and keeps version rows and three script checksums
 * in the DbVersion table. Every public operation checks disposal first. Each operation comes as a
 * synchronous and an asynchronous pair that issue the same SQL. Commands with bind variables
 * switch to by-name binding. Checksums travel as OracleChecksums, which compares the three values
 * ordinally and names each one that differs.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Oracle.ManagedDataAccess.Client;

namespace NortaVio.DbMigrator.Oracle
{
    /// <summary>
    /// Oracle implementation of DbRoutineBase. The target "database" is a schema (user): its name is
    /// upper-cased as Oracle stores unquoted names, ChangeDatabase sets CURRENT_SCHEMA, backup and
    /// access-mode methods do nothing beyond the disposed check.
    /// </summary>
    public class OracleRoutine : DbRoutineBase
    {
        /// <summary>
        /// Embedded scripts are looked up by this namespace prefix plus a file name. For example,
        /// the drop script is found as the prefix followed by Db_drop.sql.
        /// </summary>
        private const string ScriptNamePrefix = "NortaVio.DbMigrator.Oracle.";
        /// <summary>
        /// Kept so that Connect can build a fresh OracleConnection each time. The constructor
        /// rejects null and empty values, but a whitespace-only string passes.
        /// </summary>
        private readonly string connectionString;
        /// <summary>
        /// Null before Connect and after Disconnect. Connect refuses to run while it is set, so
        /// this routine holds at most one connection at a time.
        /// </summary>
        private OracleConnection connection;

        /// <summary>
        /// Resolves scripts by their full name from this class's assembly. The drop, version-table
        /// and checksum methods read scripts from it.
        /// </summary>
        private readonly MigrationPackage package = new MigrationPackage(typeof(OracleRoutine).Assembly, false);

        /// <summary>
        /// Owns its connection: Connect opens it and Disconnect closes and disposes it. Scripts are
        /// split by GoBatchSplitter, since one Oracle command holds one statement or PL/SQL block.
        /// </summary>
        public OracleRoutine(string connectionString, string targetDatabase)
            : base(targetDatabase, true, true)
        {
            if (connectionString == null)
                throw new ArgumentNullException(nameof(connectionString));
            if (connectionString.Length == 0)
                throw new ArgumentException("Строка соединения не может быть пустой.", nameof(connectionString));
            this.connectionString = connectionString;
            // Assigned once here, because the property has only a getter, so the splitter cannot
            // be replaced later.
            BatchSplitter = new GoBatchSplitter();
        }

        #region DbRoutineBase: Свойства

        public override DbConnection Connection => connection;

        public override IBatchSplitter BatchSplitter { get; }

        /// <summary>
        /// Read from the current connection, so it is available only between a successful Connect
        /// and Disconnect.
        /// </summary>
        public override string DataSource => connection.DataSource;
        #endregion

        #region DbRoutineBase: Основные управляющие методы

        public override IDisposable Connect()
        {
            // The checks run in this order: disposed first, then an existing connection. Calling
            // Connect twice without Disconnect therefore throws.
            ThrowIfDisposed();
            if (connection != null)
                throw new InvalidOperationException("Соединение уже создано.");
            connection = new OracleConnection(connectionString);
            // Handlers are attached before Open, so the state change caused by opening already
            // reaches OnConnectionStateChange.
            connection.InfoMessage += ConnectionInfoMessage;
            connection.StateChange += OnConnectionStateChange;
            try
            {
                connection.Open();
            }
            catch
            {
                // On a failed open, Disconnect detaches the handlers, disposes the connection and
                // clears the field, so Connect can be tried again. The original exception is then
                // rethrown.
                Disconnect();
                throw;
            }
            return new ConnectObject(this);
        }

        public override async Task<IDisposable> ConnectAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            if (connection != null)
                throw new InvalidOperationException("Соединение уже создано.");
            connection = new OracleConnection(connectionString);
            connection.InfoMessage += ConnectionInfoMessage;
            connection.StateChange += OnConnectionStateChange;
            try
            {
                // Same steps as Connect. A cancellation or failure during OpenAsync also goes
                // through Disconnect before the exception propagates.
                await connection.OpenAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch
            {
                Disconnect();
                throw;
            }
            return new ConnectObject(this);
        }

        public override void ChangeDatabase(string databaseName)
        {
            ThrowIfDisposed();
            // Changes only the session's default schema for unqualified names. The logged-in user
            // stays the same, so the session keeps that user's privileges.
            CreateCommandChangeSchema(databaseName).ExecuteNonQuery();
        }

        public override async Task ChangeDatabaseAsync(string databaseName, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            await CreateCommandChangeSchema(databaseName).ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public override bool IsTargetDatabaseExists()
        {
            ThrowIfDisposed();
            // COUNT always returns one row, so the scalar is never null. Any count above zero
            // means a user with the upper-cased name exists.
            return Convert.ToInt32(CreateCommandCheckTargetDatabase().ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
        }

        public override async Task<bool> IsTargetDatabaseExistsAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var res = await CreateCommandCheckTargetDatabase().ExecuteScalarAsync(cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
            return Convert.ToInt32(res, CultureInfo.InvariantCulture) > 0;
        }

        /// <summary>
        /// Creates the schema as a user without a password (the DBA sets one if the schema is to log
        /// in) that may use any tablespace.
        /// </summary>
        public override void CreateTargetDatabase()
        {
            ThrowIfDisposed();
            // DDL takes no bind variables, so the name goes through QuotedName. Its upper-casing
            // keeps the name equal to the one that IsTargetDatabaseExists searches for.
            CreateCommand("CREATE USER " + QuotedName(DatabaseName) + " NO AUTHENTICATION").ExecuteNonQuery();
            // A separate statement run after CREATE USER. If the grant fails, the user created by
            // the first statement is not removed here.
            CreateCommand("GRANT UNLIMITED TABLESPACE TO " + QuotedName(DatabaseName)).ExecuteNonQuery();
        }

        public override async Task CreateTargetDatabaseAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            await CreateCommand("CREATE USER " + QuotedName(DatabaseName) + " NO AUTHENTICATION")
                .ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            await CreateCommand("GRANT UNLIMITED TABLESPACE TO " + QuotedName(DatabaseName))
                .ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public override void DropTargetDatabase()
        {
            // What gets dropped is defined entirely by the embedded Db_drop.sql script, which the
            // package executes with this routine as the executor.
            ThrowIfDisposed();
            package[ScriptNamePrefix + "Db_drop.sql"].Execute(this);
        }

        public override async Task DropTargetDatabaseAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            await package[ScriptNamePrefix + "Db_drop.sql"].ExecuteAsync(this, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public override void BackupDatabase()
        {
            ThrowIfDisposed();
        }

        public override Task BackupDatabaseAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            return Task.CompletedTask;
        }

        public override void SetExclusiveAccessMode()
        {
            ThrowIfDisposed();
        }

        public override Task SetExclusiveAccessModeAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            return Task.CompletedTask;
        }

        public override void RestoreAccessMode(bool errorOccured)
        {
            ThrowIfDisposed();
        }

        public override Task RestoreAccessModeAsync(bool errorOccured, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            return Task.CompletedTask;
        }

        public override void CreateVersionTable()
        {
            // The table layout comes from the embedded DbVersion_create.sql. The commands below
            // expect it to have Version, ScriptName and the three checksum columns.
            ThrowIfDisposed();
            package[ScriptNamePrefix + "DbVersion_create.sql"].Execute(this);
        }

        public override async Task CreateVersionTableAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            await package[ScriptNamePrefix + "DbVersion_create.sql"].ExecuteAsync(this, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// A missing DbVersion table (ORA-00942) is reported as an incompatible database.
        /// </summary>
        public override int ReadDatabaseVersion()
        {
            ThrowIfDisposed();
            try
            {
                // MAX over an empty table still yields one row holding NULL. That value goes to
                // VersionOrIncompatible before any conversion.
                var scalar = CreateCommand("SELECT MAX(Version) FROM DbVersion").ExecuteScalar();
                return Convert.ToInt32(VersionOrIncompatible(scalar), CultureInfo.InvariantCulture);
            }
            catch (OracleException ex) when (ex.Number == 942)
            {
                // Only error 942 is translated, and the Oracle exception is kept as the inner
                // exception. Other Oracle errors propagate unchanged.
                throw new DatabaseIncompatibleException(ex.Message, ex);
            }
        }

        public override async Task<int> ReadDatabaseVersionAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            try
            {
                var scalar = await CreateCommand("SELECT MAX(Version) FROM DbVersion").ExecuteScalarAsync(cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
                return Convert.ToInt32(VersionOrIncompatible(scalar), CultureInfo.InvariantCulture);
            }
            catch (OracleException ex) when (ex.Number == 942)
            {
                throw new DatabaseIncompatibleException(ex.Message, ex);
            }
        }

        public override void WriteDatabaseVersion(int version, string scriptName, IDbChecksums checksums)
        {
            ThrowIfDisposed();
            // Inserts a new row instead of updating, so each applied script leaves its own version
            // row. Later reads take the latest one through MAX(Version).
            CreateCommandWriteDatabaseVersion(version, scriptName, checksums).ExecuteNonQuery();
        }

        public override async Task WriteDatabaseVersionAsync(int version, string scriptName, IDbChecksums checksums, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            await CreateCommandWriteDatabaseVersion(version, scriptName, checksums).ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public override IDbChecksums ReadChecksums()
        {
            ThrowIfDisposed();
            // Reads only the row with the highest version. The using block disposes the reader on
            // the return path and on the throw path.
            using (var reader = CreateCommand(ReadChecksumsText).ExecuteReader())
            {
                // With an empty DbVersion no row is returned, and that case is treated as
                // incompatible rather than as empty checksums.
                if (!reader.Read())
                    throw new DatabaseIncompatibleException("Не удалось прочитать контрольные суммы, запрос вернул пустой результат.");
                return ReadChecksums(reader);
            }
        }

        public override async Task<IDbChecksums> ReadChecksumsAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            using (var reader = await CreateCommand(ReadChecksumsText).ExecuteReaderAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
            {
                if (!await reader.ReadAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
                    throw new DatabaseIncompatibleException("Не удалось прочитать контрольные суммы, запрос вернул пустой результат.");
                return ReadChecksums(reader);
            }
        }

        /// <summary>
        /// Each checksum script is one statement returning a single scalar.
        /// </summary>
        public override IDbChecksums ComputeChecksums()
        {
            ThrowIfDisposed();
            // C# evaluates arguments left to right, so the data, constraint and routine scripts
            // run in that order, the same order the async version awaits them.
            return new OracleChecksums(ComputeChecksum("Checksum_data.sql"), ComputeChecksum("Checksum_constraint.sql"),
                ComputeChecksum("Checksum_routine.sql"));
        }

        public override async Task<IDbChecksums> ComputeChecksumsAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            // Awaited one after another, in the same order as the synchronous version.
            var chData = await ComputeChecksumAsync("Checksum_data.sql", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            var chConstraint = await ComputeChecksumAsync("Checksum_constraint.sql", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            var chRoutine = await ComputeChecksumAsync("Checksum_routine.sql", cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            return new OracleChecksums(chData, chConstraint, chRoutine);
        }

        public override void WriteChecksums(IDbChecksums checksums)
        {
            ThrowIfDisposed();
            // Zero affected rows means DbVersion has no rows. MAX(Version) of an empty table is
            // NULL, and NULL matches no row in the WHERE clause.
            if (CreateCommandWriteCheckSums(checksums).ExecuteNonQuery() == 0)
                throw new DatabaseIncompatibleException("Не удалось обновить контрольные суммы. Нет записи с текущей версией.");
        }

        public override async Task WriteChecksumsAsync(IDbChecksums checksums, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            if (await CreateCommandWriteCheckSums(checksums).ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false) == 0)
                throw new DatabaseIncompatibleException("Не удалось обновить контрольные суммы. Нет записи с текущей версией.");
        }

        public override string GetDefaultSchemaName()
        {
            // Uses the same upper-casing as QuotedName and the all_users check. For example, a
            // target named archive becomes ARCHIVE.
            return DatabaseName.ToUpperInvariant();
        }
        #endregion

        #region DbRoutineBase: Закрытые методы

        /// <summary>
        /// Filters on the top version, so the checksums come from the row written last by
        /// WriteDatabaseVersion and later updated by WriteChecksums.
        /// </summary>
        private const string ReadChecksumsText = "SELECT ChecksumData, ChecksumConstraint, ChecksumRoutine FROM DbVersion WHERE Version = (SELECT MAX(Version) FROM DbVersion)";

        protected override void Disconnect()
        {
            // Checks ownership first, then that a connection exists, then that no transaction is
            // pending. Each failed check throws before anything is closed.
            ThrowIfNotOwnConnection();
            if (connection == null)
                throw new InvalidOperationException("Соединение не существует.");
            if (IsTransactionIncomplete)
                throw new InvalidOperationException("При закрытии соединения обнаружена незафиксированная транзакция.");

            // Handlers are removed before Close, so closing the connection raises no StateChange
            // into this routine.
            connection.InfoMessage -= ConnectionInfoMessage;
            connection.StateChange -= OnConnectionStateChange;
            connection.Close();
            connection.Dispose();
            // Clearing the field lets Connect create a new connection later.
            connection = null;
        }

        private static string QuotedName(string name)
        {
            // Upper-cases the name, doubles any embedded double quote and wraps the result in
            // double quotes. For example, ab"c becomes "AB""C".
            return "\"" + name.ToUpperInvariant().Replace("\"", "\"\"") + "\"";
        }

        private static OracleChecksums ReadChecksums(DbDataReader reader)
        {
            // Convert.ToString turns DBNull into an empty string, so a NULL checksum column
            // compares as an empty value.
            return new OracleChecksums(
                checksumData: Convert.ToString(reader["ChecksumData"], CultureInfo.InvariantCulture),
                checksumConstraint: Convert.ToString(reader["ChecksumConstraint"], CultureInfo.InvariantCulture),
                checksumRoutine: Convert.ToString(reader["ChecksumRoutine"], CultureInfo.InvariantCulture));
        }

        private string ComputeChecksum(string scriptName)
        {
            // Takes the raw script text and runs it as a single command, rather than executing the
            // script through the package.
            var scriptText = ((Script)package[ScriptNamePrefix + scriptName]).GetScriptText();
            // The invariant culture keeps the string form of a numeric result the same on every
            // machine, so stored and recomputed values can be compared.
            return Convert.ToString(CreateCommand(scriptText).ExecuteScalar(), CultureInfo.InvariantCulture);
        }

        private async Task<string> ComputeChecksumAsync(string scriptName, CancellationToken cancellationToken)
        {
            var scriptText = await ((Script)package[ScriptNamePrefix + scriptName]).GetScriptTextAsync().ConfigureAwait(continueOnCapturedContext: false);
            var scalar = await CreateCommand(scriptText).ExecuteScalarAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            return Convert.ToString(scalar, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// ALTER SESSION takes no bind variables, so the name is quoted as an identifier.
        /// </summary>
        private DbCommand CreateCommandChangeSchema(string schemaName)
        {
            if (schemaName == null)
                throw new ArgumentNullException(nameof(schemaName));
            // Null is rejected before the command text is built, and the same upper-casing as in
            // CREATE USER applies to the schema name.
            return CreateCommand("ALTER SESSION SET CURRENT_SCHEMA = " + QuotedName(schemaName));
        }

        private DbCommand CreateCommandCheckTargetDatabase()
        {
            var command = CreateCommandByName("SELECT COUNT(1) FROM all_users WHERE username = :name");
            // Bound by name through CreateCommandByName. The value is upper-cased to match how
            // CreateTargetDatabase creates the user.
            AddParameter(command, "name", System.Data.DbType.String, DatabaseName.ToUpperInvariant());
            return command;
        }

        private DbCommand CreateCommandWriteCheckSums(IDbChecksums checksums)
        {
            // A null argument throws before any command is built. Checksums not created by this
            // class fail the cast with InvalidCastException.
            var cs = (OracleChecksums)(checksums ?? throw new ArgumentNullException(nameof(checksums)));
            // Updates only the row with the highest version. For example, with rows 1, 2 and 3,
            // only row 3 changes.
            var command = CreateCommandByName("UPDATE DbVersion SET ChecksumData = :d, ChecksumConstraint = :c, ChecksumRoutine = :r WHERE Version = (SELECT MAX(Version) FROM DbVersion)");
            AddParameter(command, "d", System.Data.DbType.String, cs.ChecksumData);
            AddParameter(command, "c", System.Data.DbType.String, cs.ChecksumConstraint);
            AddParameter(command, "r", System.Data.DbType.String, cs.ChecksumRoutine);
            return command;
        }

        private DbCommand CreateCommandWriteDatabaseVersion(int version, string scriptName, IDbChecksums checksums)
        {
            var cs = (OracleChecksums)(checksums ?? throw new ArgumentNullException(nameof(checksums)));
            // The version number, script name and all three checksums are stored in one insert.
            var command = CreateCommandByName("INSERT INTO DbVersion (Version, ScriptName, ChecksumData, ChecksumConstraint, ChecksumRoutine) VALUES (:versionNumber, :scriptName, :d, :c, :r)");
            AddParameter(command, "versionNumber", System.Data.DbType.Int16, version);
            AddParameter(command, "scriptName", System.Data.DbType.String, scriptName);
            AddParameter(command, "d", System.Data.DbType.String, cs.ChecksumData);
            AddParameter(command, "c", System.Data.DbType.String, cs.ChecksumConstraint);
            AddParameter(command, "r", System.Data.DbType.String, cs.ChecksumRoutine);
            return command;
        }

        /// <summary>
        /// ODP.NET binds by position unless told otherwise.
        /// </summary>
        private DbCommand CreateCommandByName(string commandText)
        {
            var command = CreateCommand(commandText);
            ((OracleCommand)command).BindByName = true;
            return command;
        }

        private static void AddParameter(DbCommand command, string name, System.Data.DbType type, object value)
        {
            // The parameter is created through the command, so it belongs to the command's
            // provider, and its DbType is set explicitly.
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = type;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        private void ConnectionInfoMessage(object sender, OracleInfoMessageEventArgs e)
        {
            // Informational server messages are forwarded as verbose trace events, not as errors.
            OnTracing(new TraceEventArgs(e.Message, TraceEventType.Verbose));
        }

        #endregion

        #region OracleRoutine: Вложенный класс OracleChecksums

        /// <summary>
        /// Представляет информацию о контрольных суммах скриптов версии БД.
        /// </summary>
        private class OracleChecksums : IDbChecksums
        {
            public OracleChecksums(string checksumData, string checksumConstraint, string checksumRoutine)
            {
                ChecksumData = checksumData;
                ChecksumConstraint = checksumConstraint;
                ChecksumRoutine = checksumRoutine;
            }

            public string ChecksumData { get; }

            public string ChecksumConstraint { get; }

            public string ChecksumRoutine { get; }

            public void CheckCompatibility(IDbChecksums other)
            {
                // Checksums from any other IDbChecksums type are rejected with
                // InvalidCastException rather than reported as a mismatch.
                var cs = other as OracleChecksums ?? throw new InvalidCastException();

                // Collects a description for each of the three parts that differ, so one exception
                // names every mismatch at once.
                var list = new List<string>(3);
                // Ordinal comparison, so any difference in case or characters counts as a
                // mismatch, while two nulls compare equal.
                if (!string.Equals(ChecksumData, cs.ChecksumData, StringComparison.Ordinal))
                    list.Add("определений таблиц и представлений");
                if (!string.Equals(ChecksumConstraint, cs.ChecksumConstraint, StringComparison.Ordinal))
                    list.Add("определений ограничений (CONSTRAINT)");
                if (!string.Equals(ChecksumRoutine, cs.ChecksumRoutine, StringComparison.Ordinal))
                    list.Add("определений хранимых процедур и функций");
                if (list.Count > 0)
                {
                    var sb = new StringBuilder();
                    // AppendLine leaves a trailing line break at the end of the exception message.
                    sb.AppendLine($"Не сходятся контрольные суммы: {string.Join(", ", list)}.");
                    // Thrown only when at least one part differs. Fully matching checksums return
                    // without any effect.
                    throw new DatabaseIncompatibleException(sb.ToString());
                }
            }
        }
        #endregion
    }
}
