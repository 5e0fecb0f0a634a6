/*
 * Implements the migrator's database operations for PostgreSQL through Npgsql: it opens and closes
 * its connection, checks for, creates and drops the target database, and reads and writes version
 * rows and schema checksums in the DbVersion table. Work beyond the inline queries comes from
 * embedded scripts, which are looked up in a MigrationPackage by resource name and run with this
 * routine passed as the execution context. The connection field is the shared state. Connect and
 * ConnectAsync create it only when it is null, Disconnect disposes it and sets it back to null,
 * and the Connection property exposes it. Checksums travel as the private PgsqlChecksums type, and
 * the write methods cast to that type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace NortaVio.DbMigrator
{
    public class PgsqlRoutine : DbRoutineBase
    {
        /// <summary>
        /// Prefix for the full resource names of the embedded scripts; for example, adding
        /// "Db_drop.sql" gives "NortaVio.DbMigrator.Pgsql.Db_drop.sql", which the package indexer
        /// resolves.
        /// </summary>
        private const string ScriptNamePrefix = "NortaVio.DbMigrator.Pgsql.";
        /// <summary>
        /// Kept so that Connect can build a new NpgsqlConnection each time, including after
        /// Disconnect has discarded the previous one.
        /// </summary>
        private readonly string connectionString;
        /// <summary>
        /// Null until Connect succeeds, unless the constructor that takes an existing connection
        /// set it; Disconnect sets it back to null.
        /// </summary>
        private NpgsqlConnection connection;

        /// <summary>
        /// Creates a routine that owns its connection, but nothing is opened here; Connect or
        /// ConnectAsync must run before any command that needs the connection.
        /// </summary>
        public PgsqlRoutine(string connectionString, string targetDatabase, IBatchSplitter batchSplitter = null)
            : this(connectionString, targetDatabase, batchSplitter, ownConnection: true)
        {
        }

        /// <summary>
        /// The connection string and database name are taken from the supplied connection, and
        /// ownConnection is false. Because the field is already set, Connect on this instance
        /// always throws, and the Notice and StateChange handlers, which are attached only in
        /// Connect, are never attached to this connection.
        /// </summary>
        [CLSCompliant(false)]
        public PgsqlRoutine(NpgsqlConnection connection, IBatchSplitter batchSplitter = null)
            : this(connection?.ConnectionString, connection?.Database, batchSplitter, ownConnection: false)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Gives indexed access to the embedded PostgreSQL scripts of this assembly; every lookup
        /// below uses ScriptNamePrefix plus a file name.
        /// </summary>
        private readonly MigrationPackage package = new MigrationPackage(typeof(PgsqlRoutine).Assembly, false);

        private PgsqlRoutine(string connectionString, string targetDatabase, IBatchSplitter batchSplitter, bool ownConnection)
            : base(targetDatabase, ownConnection, true)
        {
            // Both public constructors reach these checks, so a null or empty connection string is
            // rejected before any field is used.
            if (connectionString == null)
                throw new ArgumentNullException(nameof(connectionString));
            if (connectionString.Length == 0)
                throw new ArgumentException("Строка соединения не может быть пустой.", nameof(connectionString));
            this.connectionString = connectionString;
            // When no splitter is given, GoBatchSplitter is used.
            BatchSplitter = batchSplitter ?? CreateDefaultBatchSplitter();
        }

        #region DbRoutineBase: Свойства


        /// <summary>
        /// Returns the raw field, so it is null before Connect and after Disconnect.
        /// </summary>
        public override DbConnection Connection => connection;

        public override IBatchSplitter BatchSplitter { get; }

        /// <summary>
        /// Read from the live connection object, so the property needs a connection to exist when
        /// it is read.
        /// </summary>
        public override string DataSource => connection.DataSource;
        #endregion

        #region DbRoutineBase: Основные управляющие методы


        /// <summary>
        /// Creates, wires and opens the owned connection, then returns a ConnectObject bound to
        /// this routine.
        /// </summary>
        public override IDisposable Connect()
        {
            ThrowIfDisposed();
            // Allows only one connection at a time; a second Connect without an intervening
            // Disconnect is refused.
            if (connection != null)
                throw new InvalidOperationException("Соединение уже создано.");
            connection = new NpgsqlConnection(connectionString);
            // The handlers are attached before Open, so server notices and state changes raised
            // while opening are already routed to tracing.
            connection.Notice += ConnectionNotice;
            connection.StateChange += OnConnectionStateChange;
            try
            {
                connection.Open();
            }
            catch
            {
                // On a failed Open, Disconnect detaches the handlers, disposes the connection and
                // sets the field to null, so a later Connect can try again. The original exception
                // is then rethrown.
                Disconnect();
                throw;
            }
            return new ConnectObject(this);
        }

        /// <summary>
        /// Follows the same steps as Connect. A cancellation during OpenAsync also goes through the
        /// catch block, so the half-built connection is cleaned up before the exception propagates.
        /// </summary>
        public override async Task<IDisposable> ConnectAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            if (connection != null)
                throw new InvalidOperationException("Соединение уже создано.");
            connection = new NpgsqlConnection(connectionString);
            connection.Notice += ConnectionNotice;
            connection.StateChange += OnConnectionStateChange;
            try
            {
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
            if (databaseName == null)
                throw new ArgumentNullException(nameof(databaseName));
            // Switches the database on the already-open connection; a null name is rejected before
            // this call.
            connection.ChangeDatabase(databaseName);
        }

        /// <summary>
        /// Switches synchronously and returns a completed task; the cancellation token is not
        /// observed.
        /// </summary>
        public override Task ChangeDatabaseAsync(string databaseName, CancellationToken cancellationToken)
        {
                ThrowIfDisposed();
            if (databaseName == null)
                throw new ArgumentNullException(nameof(databaseName));
            connection.ChangeDatabase(databaseName);
            return Task.CompletedTask;
        }

        public override bool IsTargetDatabaseExists()
        {
            ThrowIfDisposed();
            // Counts rows in the pg_database catalog whose datname equals DatabaseName. The name
            // is sent as a parameter rather than spliced into the SQL, and the match is exact, so
            // letter case matters.
            var command = CreateCommand("SELECT COUNT(1) FROM pg_database WHERE datname = @name");
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@name";
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = DatabaseName;
            command.Parameters.Add(parameter);
            // COUNT returns a bigint, which is converted to int here; for example, 1 gives true
            // and 0 gives false.
            var res = Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);

            return res > 0;
        }

        public override async Task<bool> IsTargetDatabaseExistsAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var command = CreateCommand("SELECT COUNT(1) FROM pg_database WHERE datname = @name");
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@name";
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = DatabaseName;
            command.Parameters.Add(parameter);
            var res = Convert.ToInt32(await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false), CultureInfo.InvariantCulture);

            return res > 0;
        }

        public override void CreateTargetDatabase()
        {
            ThrowIfDisposed();
            // The name becomes a quoted identifier, so its case is preserved, and every embedded
            // double quote is doubled; for example, my"db becomes "my""db".
            CreateCommand("CREATE DATABASE \"" + DatabaseName?.Replace("\"", "\"\"") + "\"")
                .ExecuteNonQuery();
        }

        public override async Task CreateTargetDatabaseAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            await CreateCommand("CREATE DATABASE \"" + DatabaseName?.Replace("\"", "\"\"") + "\"")
                .ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public override void DropTargetDatabase()
        {
            ThrowIfDisposed();
            // PostgreSQL cannot drop the database a session is connected to, so the connection
            // first moves to the postgres database. The drop script then runs with $(DatabaseName)
            // replaced by the target name.
            connection.ChangeDatabase("postgres");
            package[ScriptNamePrefix + "Db_drop.sql"].Execute(this);

            // Clears every Npgsql pool, so that pooled physical connections to the dropped
            // database are not handed out again.
            NpgsqlConnection.ClearAllPools();
        }

        public override async Task DropTargetDatabaseAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            // Same order as the synchronous drop: leave the target database, run the script, clear
            // the pools. The database switch itself is synchronous.
            connection.ChangeDatabase("postgres");
            await package[ScriptNamePrefix + "Db_drop.sql"].ExecuteAsync(this, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);

            NpgsqlConnection.ClearAllPools();
        }

        /// <summary>
        /// For PostgreSQL, backup and the access-mode methods below do nothing except the disposal
        /// check. The async variants return completed tasks, and errorOccured is not used.
        /// </summary>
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

        /// <summary>
        /// Creates the DbVersion table from the embedded script. The queries below rely on its
        /// columns Version, ScriptName, ChecksumData, ChecksumConstraint and ChecksumRoutine.
        /// </summary>
        public override void CreateVersionTable()
        {
            ThrowIfDisposed();
            package[ScriptNamePrefix + "DbVersion_create.sql"].Execute(this);
        }

        public override async Task CreateVersionTableAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            await package[ScriptNamePrefix + "DbVersion_create.sql"].ExecuteAsync(this, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        public override int ReadDatabaseVersion()
        {
            ThrowIfDisposed();
            // The unquoted DbVersion folds to lowercase in PostgreSQL, so it resolves to a table
            // named dbversion. MAX(Version) yields the highest version recorded.
            var command = CreateCommand($@"SELECT MAX(Version) FROM DbVersion");
            object scalar;
            try
            {
                scalar = command.ExecuteScalar();
            }
            // 42P01 - undefined_table
            catch (PostgresException ex) when (string.Equals(ex.SqlState, "42P01", StringComparison.Ordinal))
            {
                // Only a missing table (SQLSTATE 42P01) is turned into
                // DatabaseIncompatibleException, with the server error kept as the inner
                // exception; any other error propagates unchanged.
                throw new DatabaseIncompatibleException(ex.Message, ex);
            }

            // The cast assumes Version is a smallint column; an empty table yields DBNull, which is
            // reported as an incompatible database.
            return (short)VersionOrIncompatible(scalar);
        }

        public override async Task<int> ReadDatabaseVersionAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var command = CreateCommand($@"SELECT MAX(Version) FROM DbVersion");
            object scalar;
            try
            {
                scalar = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            // 42P01 - undefined_table
            catch (PostgresException ex) when (string.Equals(ex.SqlState, "42P01", StringComparison.Ordinal))
            {
                throw new DatabaseIncompatibleException(ex.Message, ex);
            }

            return (short)VersionOrIncompatible(scalar);
        }

        /// <summary>
        /// Inserts a new row rather than updating one. Each call therefore adds history, and the
        /// next ReadDatabaseVersion sees the version just written as the maximum.
        /// </summary>
        public override void WriteDatabaseVersion(int version, string scriptName, IDbChecksums checksums)
        {
            ThrowIfDisposed();
            var command = CreateCommandWriteDatabaseVersion(version, scriptName, checksums);
            command.ExecuteNonQuery();
        }

        public override async Task WriteDatabaseVersionAsync(int version, string scriptName, IDbChecksums checksums, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var command = CreateCommandWriteDatabaseVersion(version, scriptName, checksums);
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public override IDbChecksums ReadChecksums()
        {
            ThrowIfDisposed();
            // Reads the checksum columns of the highest-version row. If several rows share that
            // version, only the first one returned is used.
            var command = CreateCommand($@"SELECT ChecksumData, ChecksumConstraint, ChecksumRoutine FROM DbVersion WHERE Version = (SELECT MAX(Version) FROM DbVersion)");
            using (var reader = command.ExecuteReader())
            {
                // An empty DbVersion table yields no row, which is reported as an incompatible
                // database rather than returned as empty checksums.
                if (!reader.Read())
                    throw new DatabaseIncompatibleException("Не удалось прочитать контрольные суммы, запрос вернул пустой результат.");

                // Convert.ToString turns a NULL column (DBNull) into an empty string. Such a value
                // compares equal only to a computed checksum that is also empty.
                return new PgsqlChecksums(
                    checksumData: Convert.ToString(reader["ChecksumData"], CultureInfo.InvariantCulture),
                    checksumConstraint: Convert.ToString(reader["ChecksumConstraint"], CultureInfo.InvariantCulture),
                    checksumRoutine: Convert.ToString(reader["ChecksumRoutine"], CultureInfo.InvariantCulture));
            }
        }

        public override async Task<IDbChecksums> ReadChecksumsAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var command = CreateCommand($@"SELECT ChecksumData, ChecksumConstraint, ChecksumRoutine FROM DbVersion WHERE Version = (SELECT MAX(Version) FROM DbVersion)");
            using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
            {
                if (!await reader.ReadAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false))
                    throw new DatabaseIncompatibleException("Не удалось прочитать контрольные суммы, запрос вернул пустой результат.");

                return new PgsqlChecksums(
                    checksumData: Convert.ToString(reader["ChecksumData"], CultureInfo.InvariantCulture),
                    checksumConstraint: Convert.ToString(reader["ChecksumConstraint"], CultureInfo.InvariantCulture),
                    checksumRoutine: Convert.ToString(reader["ChecksumRoutine"], CultureInfo.InvariantCulture));
            }
        }

        public override IDbChecksums ComputeChecksums()
        {
            ThrowIfDisposed();
            // The checksum scripts are run as raw text, without the $(DatabaseName) substitution
            // that Execute performs. Each one runs as a single command and must return its
            // checksum in the first column of the first row. The cast requires the package entry
            // to be a Script.
            var scriptText = ((Script)package[ScriptNamePrefix + "Checksum_data.sql"]).GetScriptText();
            var chData = Convert.ToString(CreateCommand(scriptText).ExecuteScalar(), CultureInfo.InvariantCulture);

            scriptText = ((Script)package[ScriptNamePrefix + "Checksum_constraint.sql"]).GetScriptText();
            var chConstraint = Convert.ToString(CreateCommand(scriptText).ExecuteScalar(), CultureInfo.InvariantCulture);

            scriptText = ((Script)package[ScriptNamePrefix + "Checksum_routine.sql"]).GetScriptText();
            var chRoutine = Convert.ToString(CreateCommand(scriptText).ExecuteScalar(), CultureInfo.InvariantCulture);

            return new PgsqlChecksums(chData, chConstraint, chRoutine);
        }

        public override async Task<IDbChecksums> ComputeChecksumsAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var scriptText = await ((Script)package[ScriptNamePrefix + "Checksum_data.sql"]).GetScriptTextAsync().ConfigureAwait(continueOnCapturedContext: false);
            var scalar = await CreateCommand(scriptText).ExecuteScalarAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            var chData = Convert.ToString(scalar, CultureInfo.InvariantCulture);

            scriptText = await ((Script)package[ScriptNamePrefix + "Checksum_constraint.sql"]).GetScriptTextAsync().ConfigureAwait(continueOnCapturedContext: false);
            scalar = await CreateCommand(scriptText).ExecuteScalarAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            var chConstraint = Convert.ToString(scalar, CultureInfo.InvariantCulture);

            scriptText = await ((Script)package[ScriptNamePrefix + "Checksum_routine.sql"]).GetScriptTextAsync().ConfigureAwait(continueOnCapturedContext: false);
            scalar = await CreateCommand(scriptText).ExecuteScalarAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            var chRoutine = Convert.ToString(scalar, CultureInfo.InvariantCulture);

            return new PgsqlChecksums(chData, chConstraint, chRoutine);
        }

        public override void WriteChecksums(IDbChecksums checksums)
        {
            ThrowIfDisposed();
            // Updates the highest-version row. An affected count of 0 means DbVersion has no rows,
            // so WriteDatabaseVersion must have run before this method.
            var count = CreateCommandWriteCheckSums(checksums).ExecuteNonQuery();
            if (count == 0)
                throw new DatabaseIncompatibleException("Не удалось обновить контрольные суммы. Нет записи с текущей версией.");
        }

        public override async Task WriteChecksumsAsync(IDbChecksums checksums, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            var count = await CreateCommandWriteCheckSums(checksums).ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (count == 0)
                throw new DatabaseIncompatibleException("Не удалось обновить контрольные суммы. Нет записи с текущей версией.");
        }

        public override string GetDefaultSchemaName()
        {
            // The default schema name is fixed as "public" and does not query the server.
            return "public";
        }
        #endregion

        #region DbRoutineBase: Закрытые методы

        protected override void Disconnect()
        {
            // Refuses routines that do not own their connection, a missing connection, and an
            // uncommitted transaction, all before anything is released.
            ThrowIfNotOwnConnection();
            if (connection == null)
                throw new InvalidOperationException("Соединение не существует.");
            if (IsTransactionIncomplete)
                throw new InvalidOperationException("При закрытии соединения обнаружена незафиксированная транзакция.");

            // The handlers are detached before Close, so closing raises no StateChange through
            // OnConnectionStateChange. Setting the field to null afterwards lets Connect create a
            // new connection.
            connection.Notice -= ConnectionNotice;
            connection.StateChange -= OnConnectionStateChange;
            connection.Close();
            connection.Dispose();
            connection = null;
        }

        private static IBatchSplitter CreateDefaultBatchSplitter()
        {
            return new GoBatchSplitter();
        }

        private DbCommand CreateCommandWriteCheckSums(IDbChecksums checksums)
        {
            // A null argument throws ArgumentNullException. A checksum object of any other
            // IDbChecksums type fails this cast with InvalidCastException, so only values from
            // ComputeChecksums or ReadChecksums of this class are accepted.
            var cs = (PgsqlChecksums)(checksums ?? throw new ArgumentNullException(nameof(checksums)));

            // Targets the same highest-version row that ReadChecksums reads, so a write followed
            // by a read returns the values just stored.
            var command = CreateCommand(@"UPDATE DbVersion SET ChecksumData = @d, ChecksumConstraint = @c, ChecksumRoutine = @r WHERE Version = (SELECT MAX(Version) FROM DbVersion)");

            var parameter = command.CreateParameter();
            parameter.ParameterName = "@d";
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = cs.ChecksumData;
            command.Parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "@c";
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = cs.ChecksumConstraint;
            command.Parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "@r";
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = cs.ChecksumRoutine;
            command.Parameters.Add(parameter);
            return command;
        }

        private DbCommand CreateCommandWriteDatabaseVersion(int version, string scriptName, IDbChecksums checksums)
        {
            var cs = (PgsqlChecksums)(checksums ?? throw new ArgumentNullException(nameof(checksums)));
            // Adds one DbVersion row. The version column must not already hold a greater value,
            // otherwise MAX(Version) will still point at the older row.
            var command = CreateCommand(@"INSERT INTO DbVersion (Version, ScriptName, ChecksumData, ChecksumConstraint, ChecksumRoutine) VALUES (@versionNumber, @scriptName, @d, @c, @r)");

            var parameter = command.CreateParameter();
            parameter.ParameterName = "@versionNumber";
            // The version is sent as Int16, matching the short cast applied when the version is
            // read back.
            parameter.DbType = System.Data.DbType.Int16;
            parameter.Value = version;
            command.Parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "@scriptName";
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = scriptName;
            command.Parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "@d";
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = cs.ChecksumData;
            command.Parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "@c";
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = cs.ChecksumConstraint;
            command.Parameters.Add(parameter);

            parameter = command.CreateParameter();
            parameter.ParameterName = "@r";
            parameter.DbType = System.Data.DbType.String;
            parameter.Value = cs.ChecksumRoutine;
            command.Parameters.Add(parameter);
            return command;
        }

        /// <summary>
        /// Forwards PostgreSQL NOTICE messages, such as those from RAISE NOTICE inside scripts, to
        /// the tracing event as Verbose entries. Only connections opened through Connect are wired
        /// to this handler.
        /// </summary>
        private void ConnectionNotice(object sender, NpgsqlNoticeEventArgs e)
        {
            var ev = new TraceEventArgs(e.Notice.MessageText, TraceEventType.Verbose);
            OnTracing(ev);
        }

        #endregion

        #region PgsqlRoutine:Вложенный класс PgsqlChecksums

        /// <summary>
        /// Представляет информацию о контрольных суммах скриптов версии БД.
        /// </summary>
        private class PgsqlChecksums : IDbChecksums
        {
            /// <summary>
            /// Holds the three checksum strings exactly as read or computed; null and empty values
            /// are stored unchanged.
            /// </summary>
            public PgsqlChecksums(string checksumData, string checksumConstraint, string checksumRoutine)
            {
                ChecksumData = checksumData;
                ChecksumConstraint = checksumConstraint;
                ChecksumRoutine = checksumRoutine;
            }

            public string ChecksumData { get; }

            public string ChecksumConstraint { get; }

            public string ChecksumRoutine { get; }

            /// <summary>
            /// A null argument, or any IDbChecksums that is not a PgsqlChecksums, throws
            /// InvalidCastException.
            /// </summary>
            public void CheckCompatibility(IDbChecksums other)
            {
                var cs = other as PgsqlChecksums ?? throw new InvalidCastException();

                var list = new List<string>(3);
                // Every pair is compared ordinally and every mismatch is collected, so one
                // exception reports them all. For example, if the data and routine checksums
                // differ, the message names both groups, joined by ", ".
                if (!string.Equals(ChecksumData, cs.ChecksumData, StringComparison.Ordinal))
                    list.Add("определений таблиц и представлений");
                if (!string.Equals(ChecksumConstraint, cs.ChecksumConstraint, StringComparison.Ordinal))
                    list.Add("определений ограничений (CONSTRAINT)");
                if (!string.Equals(ChecksumRoutine, cs.ChecksumRoutine, StringComparison.Ordinal))
                    list.Add("определений хранимых процедур и функций");
                if (list.Count > 0)
                {
                    var errInfo = string.Join(", ", list);
                    var sb = new StringBuilder();
                    sb.AppendLine($"Не сходятся контрольные суммы: {errInfo}.");
                    // The message ends with a line break added by AppendLine. No exception is
                    // thrown when all three checksums match.
                    throw new DatabaseIncompatibleException(sb.ToString());
                }
            }
        }
        #endregion
    }
}
