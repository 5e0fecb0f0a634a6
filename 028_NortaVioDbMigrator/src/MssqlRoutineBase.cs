/*
 * Carries out the SQL Server side of a migration run: checks, creates and drops the target
 * database, backs it up, switches its user access mode, and reads and writes version and checksum
 * rows in dbo.DbVersion. Every operation has a synchronous and an asynchronous form that build the
 * same commands. Fixed statements are written inline, and larger steps come from scripts embedded
 * in the package, looked up by ScriptNamePrefix plus a file name. SetExclusiveAccessMode stores
 * the database's previous access settings in instance fields, and RestoreAccessMode writes them
 * back, so the two must be called in that order on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Класс, реализующий работу с базой данных Microsoft SQL Server.
    /// </summary>
    public abstract class MssqlRoutineBase : DbRoutineBase
    {
        /// <summary>
        /// Embedded script keys are this prefix joined to a file name, for example ScriptNamePrefix
        /// + "Db_drop.sql" gives "NortaVio.DbMigrator.Mssql.Db_drop.sql"; the package indexer must
        /// hold a script under that exact key.
        /// </summary>
        private const string ScriptNamePrefix = "NortaVio.DbMigrator.Mssql.";

        /// <summary>
        /// Holds the embedded SQL scripts, loaded from the assembly that contains the MssqlRoutine
        /// type; every package lookup in this class reads from it.
        /// </summary>
        private readonly MigrationPackage package = new MigrationPackage(typeof(MssqlRoutine).Assembly, false);
        /// <summary>
        /// Filled in by SetExclusiveAccessMode and sent back by RestoreAccessMode; if
        /// RestoreAccessMode runs without a prior successful switch, this default of MultiUser is
        /// what gets written.
        /// </summary>
        private UserAccessMode savedUserAccessMode = UserAccessMode.MultiUser;
        /// <summary>
        /// Paired with savedUserAccessMode: saved during the switch to exclusive mode and sent back
        /// as 1 or 0 on restore; it stays false until a switch has read the real value.
        /// </summary>
        private bool savedStatsAsyncOn = false;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MssqlRoutineBase" />.
        /// </summary>
        /// <param name="connectionString">
        /// Строка соединения с базой данных.
        /// </param>
        /// <param name="targetDatabase">
        /// Имя целевой базы данных.
        /// </param>
        /// <param name="batchSplitter">
        /// Объект, используемый для разделения исполняемой инструкции SQL на
        /// пакеты. Если передана пустая ссылка, будет использован
        /// <see cref="GoBatchSplitter" />.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// <para>
        /// Параметр <paramref name="connectionString" /> содержит пустую
        /// строку.
        /// </para>
        /// <para>-или-</para>
        /// <para>
        /// Параметр <paramref name="targetDatabase" /> содержит пустую
        /// строку.
        /// </para>
        /// </exception>
        /// <exception cref="System.ArgumentNullException">
        /// Параметр <paramref name="connectionString" /> содержит пустую
        /// ссылку.
        /// </exception>
        /// <remarks>
        /// <para>
        /// Если параметр <paramref name="targetDatabase" /> содержит пустую
        /// ссылку, то целевая базы данных берется из строки соединения.
        /// </para>
        /// <para>
        /// Данные, которые возвращаются самими командами SQL-запросов, логируются
        /// как <see cref="TraceLevel" />. Служебные
        /// сообщения SQL-сервера, которые могут быть получены из обработчика
        /// события SqlConnection.InfoMessage, логируются с уровнем
        /// <see cref="TraceLevel" />.
        /// </para>
        /// </remarks>
        protected MssqlRoutineBase(string connectionString, string targetDatabase,
            IBatchSplitter batchSplitter, bool ownConnection)
            : base(targetDatabase, ownConnection, true)
        {
            // A null string is checked first so that it raises ArgumentNullException rather than
            // the ArgumentException used for an empty string.
            if (connectionString == null)
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            if (connectionString.Length == 0)
            {
                throw new ArgumentException("Строка соединения не может быть пустой.",
                    nameof(connectionString));
            }

            // Derived classes open their connections from this value, so it must be set before any
            // Connect call.
            ConnectionString = connectionString;
            // A null splitter is replaced here, so BatchSplitter is never null after construction.
            BatchSplitter = batchSplitter ?? CreateDefaultBatchSplitter();
            // Defaults: back up before updating, switch to exclusive access, and leave the access
            // mode unchanged after an error unless RestoreAccessModeAfterError is turned on.
            MakeBackup = true;
            UseExclusiveAccessMode = true;
            RestoreAccessModeAfterError = false;
        }

        /// <summary>
        /// Возвращает объект, используемый для разделения инструкции SQL на пакеты.
        /// </summary>
        public override IBatchSplitter BatchSplitter { get; }

        /// <summary>
        /// Получает или задает признак, указывающий, что перед обновлением
        /// необходимо создать резервную копию базы данных.
        /// </summary>
        public bool MakeBackup { get; set; }

        /// <summary>
        /// Получает или устанавливает признак, указывающий, что базу данных
        /// необходимо временно перевести в эксклюзивный режим для обновления.
        /// </summary>
        public bool UseExclusiveAccessMode { get; set; }

        /// <summary>
        /// Получает или устанавливает признак, указывающий, что в случае
        /// возникновения ошибки нужно перевести базу в исходный режим доступа.
        /// </summary>
        public bool RestoreAccessModeAfterError { get; set; }

        /// <summary>
        /// Возвращает строку подключения к базе данных.
        /// </summary>
        protected string ConnectionString { get; }

        #region DbRoutineBase interface members

        /// <summary>
        /// Counts rows in sys.databases whose name equals DatabaseName; a count of 1 gives true and
        /// 0 gives false.
        /// </summary>
        public override bool IsTargetDatabaseExists()
        {
            ThrowIfDisposed();
            // ExecuteScalar returns a boxed value, so it is converted with the invariant culture
            // before comparing with zero.
            return Convert.ToInt32(CreateCommandCheckTargetDatabase().ExecuteScalar(),
                CultureInfo.InvariantCulture) > 0;
        }

        public override async Task<bool> IsTargetDatabaseExistsAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            object val = await CreateCommandCheckTargetDatabase().ExecuteScalarAsync(cancellationToken)
                .ConfigureAwait(false);
            return Convert.ToInt32(val, CultureInfo.InvariantCulture) > 0;
        }

        /// <summary>
        /// Builds the database name as a bracket-quoted identifier instead of sending it as a
        /// parameter.
        /// </summary>
        public override void CreateTargetDatabase()
        {
            ThrowIfDisposed();
            // Each closing bracket in the name is doubled so it stays inside the quotes: a name
            // a]b becomes [a]]b].
            CreateCommand("CREATE DATABASE [" + DatabaseName?.Replace("]", "]]") + "]")
                .ExecuteNonQuery();
        }

        public override async Task CreateTargetDatabaseAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            await CreateCommand("CREATE DATABASE [" + DatabaseName?.Replace("]", "]]") + "]")
                .ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the embedded Db_drop.sql script against this routine.
        /// </summary>
        public override void DropTargetDatabase()
        {
            ThrowIfDisposed();
            package[ScriptNamePrefix + "Db_drop.sql"].Execute(this);
        }

        public override async Task DropTargetDatabaseAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            await package[ScriptNamePrefix + "Db_drop.sql"].ExecuteAsync(this, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// When MakeBackup is false this returns without running anything, so callers can call it
        /// unconditionally.
        /// </summary>
        public override void BackupDatabase()
        {
            ThrowIfDisposed();

            if (!MakeBackup)
            {
                return;
            }

            package[ScriptNamePrefix + "Db_backup.sql"].Execute(this);
        }

        public override async Task BackupDatabaseAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            if (!MakeBackup)
            {
                return;
            }

            await package[ScriptNamePrefix + "Db_backup.sql"].ExecuteAsync(this, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Switches the database to single-user mode through an embedded script and saves the
        /// access settings that script reports, for RestoreAccessMode to use later.
        /// </summary>
        public override void SetExclusiveAccessMode()
        {
            ThrowIfDisposed();

            // With UseExclusiveAccessMode off nothing is run and the saved fields keep their
            // previous values.
            if (!UseExclusiveAccessMode)
            {
                return;
            }

            // The script text comes from Script.GetScriptTextWithParams, which takes this routine,
            // rather than from a plain Execute, because its result row has to be read here.
            string scriptText = ((Script)package[ScriptNamePrefix + "Db_userAccess_to_SINGLE_USER.sql"])
                   .GetScriptTextWithParams(this);
            try
            {
                using var reader = ExecuteReader(scriptText);
                // The first row holds the settings as they were before the switch; if the script
                // returns no row, reading the columns below throws and the catch block handles it.
                reader.Read();
                // UserAccess must come back as an Int32, since unboxing to this int-based enum
                // needs that exact type; StatsAsyncOn must come back as a bool.
                savedUserAccessMode = (UserAccessMode)reader["UserAccess"];
                savedStatsAsyncOn = (bool)reader["StatsAsyncOn"];
            }
            catch
            {
                // The failure is traced at Error level and then rethrown with throw; so the caller
                // still receives the original exception and stack trace.
                var args = new TraceEventArgs("Не удалось перевести базу данных в режим SINGLE_USER.",
                    TraceEventType.Error);
                OnTracing(args);
                throw;
            }
        }

        /// <summary>
        /// Asynchronous twin of SetExclusiveAccessMode, with the same early return, saved fields
        /// and error tracing.
        /// </summary>
        public override async Task SetExclusiveAccessModeAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            if (!UseExclusiveAccessMode)
            {
                return;
            }

            string scriptText = await ((Script)package[ScriptNamePrefix + "Db_userAccess_to_SINGLE_USER.sql"])
                .GetScriptTextWithParamsAsync(this)
                .ConfigureAwait(false);
            try
            {
                using var reader = await ExecuteReaderAsync(scriptText, cancellationToken)
                    .ConfigureAwait(false);
                // The ReadAsync result is not checked, just as in the synchronous version; missing
                // columns fail in the lines below.
                await reader.ReadAsync(cancellationToken).ConfigureAwait(false);
                savedUserAccessMode = (UserAccessMode)reader["UserAccess"];
                savedStatsAsyncOn = (bool)reader["StatsAsyncOn"];
            }
            catch
            {
                var args = new TraceEventArgs("Не удалось перевести базу данных в режим SINGLE_USER.",
                    TraceEventType.Error);
                OnTracing(args);
                throw;
            }
        }

        /// <summary>
        /// Writes the saved access settings back through the embedded Db_userAccess_set.sql script,
        /// with both values passed as parameters.
        /// </summary>
        public override void RestoreAccessMode(bool errorOccured)
        {
            ThrowIfDisposed();

            if (!UseExclusiveAccessMode)
            {
                return;
            }

            // After a failed update the restore is skipped unless RestoreAccessModeAfterError is
            // set; with the defaults errorOccured = true returns here, leaving the database in the
            // mode SetExclusiveAccessMode chose.
            if (errorOccured && !RestoreAccessModeAfterError)
            {
                return;
            }

            string scriptText = ((Script)package[ScriptNamePrefix + "Db_userAccess_set.sql"])
                .GetScriptTextWithParams(this);
            // The saved fields are bound as @userAccess and @statsAsyncOn by
            // CreateCommandRestoreAccessMode.
            CreateCommandRestoreAccessMode(scriptText).ExecuteNonQuery();
        }

        /// <summary>
        /// Asynchronous twin of RestoreAccessMode with the same two early returns.
        /// </summary>
        public override async Task RestoreAccessModeAsync(bool errorOccured, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            if (!UseExclusiveAccessMode)
            {
                return;
            }

            if (errorOccured && !RestoreAccessModeAfterError)
            {
                return;
            }

            string scriptText = await ((Script)package[ScriptNamePrefix + "Db_userAccess_set.sql"])
                .GetScriptTextWithParamsAsync(this)
                .ConfigureAwait(false);
            await CreateCommandRestoreAccessMode(scriptText)
                .ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Creates the dbo.DbVersion table by running the embedded DbVersion_create.sql script.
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
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the highest number in dbo.DbVersion.Version.
        /// </summary>
        public override int ReadDatabaseVersion()
        {
            ThrowIfDisposed();

            const string scriptText = "SELECT MAX([Version]) FROM dbo.DbVersion";
            DbCommand command = CreateCommand(scriptText);
            object val;

            // Only SqlException with Class 16 and State 1 is turned into
            // DatabaseIncompatibleException; other errors reach the caller unchanged.
            try
            {
                val = command.ExecuteScalar();
            }
            catch (SqlException ex) when (ex.Class == 16 && ex.State == 1)
            {
                throw new DatabaseIncompatibleException(ex.Message, ex);
            }

            // The cast assumes the Version column is smallint. On an empty table MAX returns
            // DBNull, which is reported as an incompatible database.
            return (short)VersionOrIncompatible(val);
        }

        /// <summary>
        /// Asynchronous twin of ReadDatabaseVersion with the same exception filter and cast.
        /// </summary>
        public override async Task<int> ReadDatabaseVersionAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            const string scriptText = "SELECT MAX([Version]) FROM dbo.DbVersion";
            DbCommand command = CreateCommand(scriptText);
            object val;

            try
            {
                val = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (SqlException ex) when (ex.Class == 16 && ex.State == 1)
            {
                throw new DatabaseIncompatibleException(ex.Message, ex);
            }

            return (short)VersionOrIncompatible(val);
        }

        /// <summary>
        /// Adds one row to dbo.DbVersion for the given version, script name and checksums.
        /// </summary>
        public override void WriteDatabaseVersion(int version, string scriptName, IDbChecksums checksums)
        {
            ThrowIfDisposed();
            CreateCommandWriteDatabaseVersion(version, scriptName, checksums).ExecuteNonQuery();
        }

        public override async Task WriteDatabaseVersionAsync(int version, string scriptName,
            IDbChecksums checksums, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            await CreateCommandWriteDatabaseVersion(version, scriptName, checksums)
                .ExecuteNonQueryAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the three checksums stored on the row, or rows, holding the highest version.
        /// </summary>
        public override IDbChecksums ReadChecksums()
        {
            ThrowIfDisposed();

            // On an empty table the subquery yields NULL, no row matches, and the check below
            // reports the database as incompatible.
            const string scriptText = "SELECT ChecksumData, ChecksumConstraint, ChecksumRoutine "
                + "FROM dbo.DbVersion "
                + "WHERE Version = (SELECT MAX(Version) FROM dbo.DbVersion)";

            using (DbDataReader reader = CreateCommand(scriptText).ExecuteReader())
            {
                // Only the first matching row is read; if several rows share the top version, the
                // others are ignored.
                if (!reader.Read())
                {
                    throw new DatabaseIncompatibleException("Не удалось прочитать контрольные суммы, "
                        + "запрос вернул пустой результат.");
                }

                // The argument order is data, constraint, routine, the same order the
                // MssqlChecksums constructor takes; a NULL column makes Convert.ToInt32 throw
                // InvalidCastException.
                return new MssqlChecksums(
                    Convert.ToInt32(reader["ChecksumData"], CultureInfo.InvariantCulture),
                    Convert.ToInt32(reader["ChecksumConstraint"], CultureInfo.InvariantCulture),
                    Convert.ToInt32(reader["ChecksumRoutine"], CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Asynchronous twin of ReadChecksums with the same empty-result check.
        /// </summary>
        public override async Task<IDbChecksums> ReadChecksumsAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            const string scriptText = "SELECT ChecksumData, ChecksumConstraint, ChecksumRoutine "
                + "FROM dbo.DbVersion "
                + "WHERE Version = (SELECT MAX(Version) FROM dbo.DbVersion)";

            using (DbDataReader reader = await CreateCommand(scriptText).ExecuteReaderAsync(cancellationToken)
                                                                        .ConfigureAwait(false))
            {
                if (!await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    throw new DatabaseIncompatibleException("Не удалось прочитать контрольные суммы, "
                        + "запрос вернул пустой результат.");
                }

                return new MssqlChecksums(
                    Convert.ToInt32(reader["ChecksumData"], CultureInfo.InvariantCulture),
                    Convert.ToInt32(reader["ChecksumConstraint"], CultureInfo.InvariantCulture),
                    Convert.ToInt32(reader["ChecksumRoutine"], CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Works out the current checksums by running three embedded scripts, each returning a
        /// single value, in the order data, constraints, routines.
        /// </summary>
        public override IDbChecksums ComputeChecksums()
        {
            ThrowIfDisposed();

            // GetScriptText is used here without parameters, unlike the access-mode scripts.
            string scriptText = ((Script)package[ScriptNamePrefix + "Checksum_data.sql"]).GetScriptText();
            object val = CreateCommand(scriptText).ExecuteScalar();
            int checksumData =
                Convert.ToInt32(val, CultureInfo.InvariantCulture);

            scriptText = ((Script)package[ScriptNamePrefix + "Checksum_constraint.sql"]).GetScriptText();
            val = CreateCommand(scriptText).ExecuteScalar();
            int checksumConstraint = Convert.ToInt32(val, CultureInfo.InvariantCulture);

            scriptText = ((Script)package[ScriptNamePrefix + "Checksum_routine.sql"]).GetScriptText();
            val = CreateCommand(scriptText).ExecuteScalar();
            int checksumRoutine = Convert.ToInt32(val, CultureInfo.InvariantCulture);

            // The result can be passed to WriteChecksums, WriteDatabaseVersion or
            // CheckCompatibility, all of which cast it back to MssqlChecksums.
            return new MssqlChecksums(checksumData, checksumConstraint, checksumRoutine);
        }

        /// <summary>
        /// Asynchronous twin of ComputeChecksums, running the three scripts one after another.
        /// </summary>
        public override async Task<IDbChecksums> ComputeChecksumsAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            string scriptText = await ((Script)package[ScriptNamePrefix + "Checksum_data.sql"])
                .GetScriptTextAsync()
                .ConfigureAwait(false);
            object val = await CreateCommand(scriptText).ExecuteScalarAsync(cancellationToken)
                .ConfigureAwait(false);
            int checksumData = Convert.ToInt32(val, CultureInfo.InvariantCulture);

            scriptText = await ((Script)package[ScriptNamePrefix + "Checksum_constraint.sql"])
                .GetScriptTextAsync()
                .ConfigureAwait(false);
            val = await CreateCommand(scriptText).ExecuteScalarAsync(cancellationToken)
                .ConfigureAwait(false);
            int checksumConstraint = Convert.ToInt32(val, CultureInfo.InvariantCulture);

            scriptText = await ((Script)package[ScriptNamePrefix + "Checksum_routine.sql"])
                .GetScriptTextAsync()
                .ConfigureAwait(false);
            val = await CreateCommand(scriptText).ExecuteScalarAsync(cancellationToken)
                .ConfigureAwait(false);
            int checksumRoutine = Convert.ToInt32(val, CultureInfo.InvariantCulture);

            return new MssqlChecksums(checksumData, checksumConstraint, checksumRoutine);
        }

        /// <summary>
        /// Overwrites the checksums on the highest-version row of dbo.DbVersion.
        /// </summary>
        public override void WriteChecksums(IDbChecksums checksums)
        {
            ThrowIfDisposed();
            // Zero affected rows means no row matched the top-version subquery, which happens only
            // when the table is empty.
            if (CreateCommandWriteCheckSums(checksums).ExecuteNonQuery() == 0)
            {
                throw new DatabaseIncompatibleException("Не удалось обновить контрольные суммы. "
                    + "Нет записи с текущей версией.");
            }
        }

        public override async Task WriteChecksumsAsync(IDbChecksums checksums, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            if (await CreateCommandWriteCheckSums(checksums)
                          .ExecuteNonQueryAsync(cancellationToken)
                          .ConfigureAwait(false) == 0)
            {
                throw new DatabaseIncompatibleException("Не удалось обновить контрольные суммы. "
                    + "Нет записи с текущей версией.");
            }
        }

        /// <summary>
        /// Returns "dbo", the same schema that the fixed dbo.DbVersion statements in this class
        /// name directly.
        /// </summary>
        public override string GetDefaultSchemaName()
        {
            return "dbo";
        }

        #endregion DbRoutineBase

        #region Helper methods

        private static IBatchSplitter CreateDefaultBatchSplitter()
        {
            return new GoBatchSplitter();
        }

        private void ConnectionInfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            foreach (object item in e.Errors)
            {
                var args = new TraceEventArgs(((SqlError)item).Message, TraceEventType.Verbose);
                OnTracing(args);
            }
        }

        /// <summary>
        /// Builds the existence query used by both IsTargetDatabaseExists methods, binding the name
        /// as a parameter instead of joining it into the text.
        /// </summary>
        private DbCommand CreateCommandCheckTargetDatabase()
        {
            const string scriptText = "SELECT COUNT(1) FROM sys.databases WHERE Name = @name";
            DbCommand command = CreateCommand(scriptText);
            DbParameter param = command.CreateParameter();
            param.ParameterName = "@name";
            param.DbType = DbType.String;
            // The name checked is DatabaseName, the target database, not the database named in the
            // connection string.
            param.Value = DatabaseName;
            command.Parameters.Add(param);
            return command;
        }

        /// <summary>
        /// Binds the two values saved by SetExclusiveAccessMode onto the restore script; both are
        /// sent as Int32.
        /// </summary>
        private DbCommand CreateCommandRestoreAccessMode(string scriptText)
        {
            DbCommand command = CreateCommand(scriptText);

            DbParameter param = command.CreateParameter();
            param.ParameterName = "@userAccess";
            param.DbType = DbType.Int32;
            // The enum is sent as its number: MultiUser gives 0, SingleUser 1, RestrictedUser 2.
            param.Value = (int)savedUserAccessMode;
            command.Parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "@statsAsyncOn";
            param.DbType = DbType.Int32;
            // The saved bool becomes 1 or 0 because the parameter is declared as Int32.
            param.Value = savedStatsAsyncOn ? 1 : 0;
            command.Parameters.Add(param);

            return command;
        }

        /// <summary>
        /// Builds the INSERT for a new dbo.DbVersion row; a null checksums argument throws
        /// ArgumentNullException, and a checksums object of any type other than MssqlChecksums
        /// throws InvalidCastException at the cast.
        /// </summary>
        private DbCommand CreateCommandWriteDatabaseVersion(int version, string scriptName, IDbChecksums checksums)
        {
            var checksums2 = (MssqlChecksums)
                (checksums ?? throw new ArgumentNullException(nameof(checksums)));
            const string scriptText = "INSERT INTO dbo.DbVersion ([Version], [ScriptName], [ChecksumData], [ChecksumConstraint], [ChecksumRoutine]) "
                + "VALUES (@versionNumber, @scriptName, @d, @c, @r)";

            DbCommand command = CreateCommand(scriptText);

            DbParameter param = command.CreateParameter();
            param.ParameterName = "@versionNumber";
            // The int version is declared as Int16 so that it matches the smallint column that
            // ReadDatabaseVersion casts back to short.
            param.DbType = DbType.Int16;
            param.Value = version;
            command.Parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "@scriptName";
            param.DbType = DbType.String;
            param.Value = scriptName;
            command.Parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "@d";
            param.DbType = DbType.Int32;
            param.Value = checksums2.ChecksumData;
            command.Parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "@c";
            param.DbType = DbType.Int32;
            param.Value = checksums2.ChecksumConstraint;
            command.Parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "@r";
            param.DbType = DbType.Int32;
            param.Value = checksums2.ChecksumRoutine;
            command.Parameters.Add(param);

            return command;
        }

        /// <summary>
        /// Builds the UPDATE used by both WriteChecksums methods, with the same null and type rules
        /// as CreateCommandWriteDatabaseVersion.
        /// </summary>
        private DbCommand CreateCommandWriteCheckSums(IDbChecksums checksums)
        {
            var checksums2 = (MssqlChecksums)
                (checksums ?? throw new ArgumentNullException(nameof(checksums)));
            // Every row whose Version equals the current maximum is updated, so duplicate
            // top-version rows all get the new values.
            const string scriptText = "UPDATE dbo.DbVersion SET ChecksumData = @d, ChecksumConstraint = @c, "
                + "ChecksumRoutine = @r "
                + "WHERE Version = (SELECT MAX(Version) FROM dbo.DbVersion)";

            DbCommand command = CreateCommand(scriptText);

            DbParameter param = command.CreateParameter();
            param.ParameterName = "@d";
            param.DbType = DbType.Int32;
            param.Value = checksums2.ChecksumData;
            command.Parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "@c";
            param.DbType = DbType.Int32;
            param.Value = checksums2.ChecksumConstraint;
            command.Parameters.Add(param);

            param = command.CreateParameter();
            param.ParameterName = "@r";
            param.DbType = DbType.Int32;
            param.Value = checksums2.ChecksumRoutine;
            command.Parameters.Add(param);

            return command;
        }
        #endregion Helper methods

        /// <summary>
        /// Numbers the three access modes from 0; RestoreAccessMode sends these numbers to the
        /// server as they are.
        /// </summary>
        private enum UserAccessMode : int
        {
            MultiUser = 0,
            SingleUser,
            RestrictedUser
        }

        /// <summary>
        /// Holds the three checksums as unchanging values; the rest of the class casts every
        /// IDbChecksums it receives to this type.
        /// </summary>
        private class MssqlChecksums : IDbChecksums
        {
            public MssqlChecksums(int checksumData, int checksumConstraint, int checksumRoutine)
            {
                ChecksumData = checksumData;
                ChecksumConstraint = checksumConstraint;
                ChecksumRoutine = checksumRoutine;
            }

            public int ChecksumData { get; }

            public int ChecksumConstraint { get; }

            public int ChecksumRoutine { get; }

            /// <summary>
            /// Compares each of the three values with another set and throws one exception that
            /// names every category that differs.
            /// </summary>
            public void CheckCompatibility(IDbChecksums other)
            {
                // A checksums object from another implementation cannot be compared and raises
                // InvalidCastException.
                if (other is not MssqlChecksums checksums)
                {
                    throw new InvalidCastException();
                }

                // Capacity 3 matches the three possible mismatches.
                var items = new List<string>(3);

                if (ChecksumData != checksums.ChecksumData)
                {
                    items.Add("определений таблиц и представлений");
                }

                if (ChecksumConstraint != checksums.ChecksumConstraint)
                {
                    items.Add("определений ограничений (CONSTRAINT)");
                }

                if (ChecksumRoutine != checksums.ChecksumRoutine)
                {
                    items.Add("определений хранимых процедур и функций");
                }

                // For example, if the data and routine checksums differ, the message lists the
                // table-and-view part and then the procedure-and-function part, joined by a comma;
                // if all three match, nothing is thrown.
                if (items.Count != 0)
                {
                    var text = String.Join(", ", items);
                    var sb = new StringBuilder();
                    sb.AppendLine("Не сходятся контрольные суммы: " + text + ".");
                    throw new DatabaseIncompatibleException(sb.ToString());
                }
            }
        }
    }
}
