/*
 * Provides the shared execution core for database-specific routines. Derived classes supply the
 * connection, the batch splitter and the database operations. This class turns a script into
 * individual statements, builds commands bound to the current transaction and timeout, and tracks
 * one transaction at a time. Every script method splits the text with BatchSplitter and runs the
 * pieces in order on Connection, so that connection must already be open. BeginTransaction,
 * followed by CommitTransaction or RollBackTransaction, brackets the work, and commands created in
 * between join the transaction. Disposal refuses to proceed while a transaction is open, and it
 * disconnects only when the instance owns its connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Базовый объект для выполнения общих процедур с базой данных, таких как создание базы данных, отслеживание версии базы данных,
    /// выполнение SQL-скриптов и прочее.
    /// </summary>
    public abstract class DbRoutineBase : IContext, IDisposable
    {
        /// <summary>
        /// When false, the connection belongs to the caller: Dispose leaves it alone, and
        /// ThrowIfNotOwnConnection rejects operations that need ownership.
        /// </summary>
        private readonly bool ownConnection;
        /// <summary>
        /// When false, the transaction calls do nothing and commands are never given a transaction,
        /// so every statement runs outside one.
        /// </summary>
        private readonly bool supportsTransaction;

        /// <summary>
        /// Holds the single open transaction, and null means none is open; IsTransactionIncomplete
        /// reports exactly this. Only BeginTransaction sets it, and it is cleared after a
        /// successful commit or rollback.
        /// </summary>
        private DbTransaction currentTransaction;
        private bool disposed;

        /// <summary>
        /// Инициализирует абстрактный класс <see cref="DbRoutineBase"/>.
        /// </summary>
        /// <param name="targetDatabase">Логическое имя базы данных.</param>
        /// <param name="ownConnection">
        /// <c>true</c>, если объект управляет соединением с базой данных, в противном случае — <c>false</c>.
        /// </param>
        /// <param name="supportsTransaction">
        /// <c>true</c>, если провайдер базы данных поддерживает транзакции, в противном случае — <c>false</c>
        /// (по умолчанию значение равно <c>true</c>).
        /// </param>
        /// <exception cref="ArgumentNullException">Имя целевой базы данных не задано.</exception>
        protected DbRoutineBase(string targetDatabase, bool ownConnection, bool supportsTransaction = true)
        {
            // Null and empty names fail with different exception types, ArgumentNullException and
            // ArgumentException, so callers can tell the two apart. A name made only of whitespace
            // passes both checks.
            if (targetDatabase == null)
            {
                throw new ArgumentNullException(nameof(targetDatabase));
            }
            if (targetDatabase.Length == 0)
            {
                throw new ArgumentException("Имя целевой базы данных не задано.", nameof(targetDatabase));
            }
            DatabaseName = targetDatabase;
            this.ownConnection = ownConnection;
            this.supportsTransaction = supportsTransaction;
            // The 60-second default is copied into each command when the command is created, so
            // changing CommandTimeout affects only commands created afterwards.
            CommandTimeout = 60;
        }

        /// <summary>
        /// Возвращает логическое имя базы данных после подключения к ней, иначе — ничего.
        /// </summary>
        public string DatabaseName { get; }

        /// <summary>
        /// Возвращает объект подключения к базе данных.
        /// </summary>
        public abstract DbConnection Connection { get; }

        /// <summary>
        /// Возвращает источник данных (имя сервера).
        /// </summary>
        public abstract string DataSource { get; }

        /// <summary>
        /// Возвращает или задаёт время ожидания в секундах при выполнении команды к базе данных.
        /// </summary>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// Возвращает экземпляр объекта, разбивающего пакет SQL-инструкций для выполнения по отдельности.
        /// </summary>
        public abstract IBatchSplitter BatchSplitter { get; }

        /// <summary>
        /// Создаёт объект подключения к базе данных.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
        public abstract IDisposable Connect();

        /// <summary>
        /// Асинхронно создаёт объект подключения к базе данных.
        /// </summary>
        /// <param name="cancellationToken">Маркер отмены для отслеживания отмены задачи.</param>
        /// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
        public abstract Task<IDisposable> ConnectAsync(CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract void ChangeDatabase(string databaseName);

        /// <inheritdoc/>
        public abstract Task ChangeDatabaseAsync(string databaseName, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract bool IsTargetDatabaseExists();

        /// <inheritdoc/>
        public abstract Task<bool> IsTargetDatabaseExistsAsync(CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract void CreateTargetDatabase();

        /// <inheritdoc/>
        public abstract Task CreateTargetDatabaseAsync(CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract void DropTargetDatabase();

        /// <inheritdoc/>
        public abstract Task DropTargetDatabaseAsync(CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract void BackupDatabase();

        /// <inheritdoc/>
        public abstract Task BackupDatabaseAsync(CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract void SetExclusiveAccessMode();

        /// <inheritdoc/>
        public abstract Task SetExclusiveAccessModeAsync(CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract void RestoreAccessMode(bool errorOccured);

        /// <inheritdoc/>
        public abstract Task RestoreAccessModeAsync(bool errorOccured, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract void CreateVersionTable();

        /// <inheritdoc/>
        public abstract Task CreateVersionTableAsync(CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract int ReadDatabaseVersion();

        /// <inheritdoc/>
        public abstract Task<int> ReadDatabaseVersionAsync(CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract void WriteDatabaseVersion(int version, string scriptName, IDbChecksums checksums);

        /// <inheritdoc/>
        public abstract Task WriteDatabaseVersionAsync(int version, string scriptName, IDbChecksums checksums, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract IDbChecksums ReadChecksums();

        /// <inheritdoc/>
        public abstract Task<IDbChecksums> ReadChecksumsAsync(CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract IDbChecksums ComputeChecksums();

        /// <inheritdoc/>
        public abstract Task<IDbChecksums> ComputeChecksumsAsync(CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract void WriteChecksums(IDbChecksums checksums);

        /// <inheritdoc/>
        public abstract Task WriteChecksumsAsync(IDbChecksums checksums, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public abstract string GetDefaultSchemaName();

        /// <summary>
        /// Проверяет, находится ли текущий контекст в состоянии выполнения транзакции.
        /// </summary>
        public bool IsTransactionIncomplete
        {
            get { return currentTransaction != null; }
        }

        /// <summary>
        /// Выполняет инструкции, содержащиеся в пакете сценариев, и возвращает количество затронутых строк.
        /// </summary>
        /// <param name="batchScript">Пакет SQL-инструкций.</param>
        /// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
        public int ExecuteNonQuery(string batchScript)
        {
            // Each public entry point checks for disposal first, before it touches BatchSplitter
            // or Connection.
            ThrowIfDisposed();

            // Splitting lets one script hold several statements in whatever form the dialect's
            // splitter recognises, and each piece becomes its own command. If the splitter yields
            // nothing, no command runs and the result is 0.
            IEnumerable<string> statements = BatchSplitter.GetStatements(batchScript);
            int rowsAffected = 0;
            foreach (string statement in statements)
            {
                // A new command is created for each statement, so each carries its own text while
                // sharing the transaction and timeout.
                DbCommand command = CreateCommand(statement);
                // Counts from all statements are summed; for example, statements reporting 3 and 2
                // rows give 5. ADO.NET commands return -1 for statements other than UPDATE, INSERT
                // and DELETE, so such a statement lowers the total by one.
                rowsAffected += command.ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Выполняет инструкции, содержащиеся в пакете сценариев, и возвращает количество затронутых строк.
        /// </summary>
        /// <param name="batchScript">Пакет SQL-инструкций.</param>
        /// <param name="cancellationToken">Маркер отмены для отслеживания отмены задачи.</param>
        /// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
        public async Task<int> ExecuteNonQueryAsync(string batchScript, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            IEnumerable<string> statements = BatchSplitter.GetStatements(batchScript);
            int rowsAffected = 0;
            foreach (string statement in statements)
            {
                DbCommand command = CreateCommand(statement);
                // Statements run one after another, and each is awaited before the next starts.
                // The same token is passed to every command.
                rowsAffected += await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            }
            return rowsAffected;
        }

        /// <summary>
        /// Выполняет инструкции, содержащиеся в пакете сценариев, и возвращает первый столбец первой строки из результирующего набора.
        /// </summary>
        /// <param name="batchScript">Пакет SQL-инструкций.</param>
        /// <exception cref="InvalidOperationException">
        /// Соединение закрыто. – ИЛИ – Ошибка выполнения команды.
        /// </exception>
        /// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
        public object ExecuteScalar(string batchScript)
        {
            ThrowIfDisposed();

            IEnumerable<string> statements = BatchSplitter.GetStatements(batchScript);
            object scalar = null;
            foreach (string statement in statements)
            {
                DbCommand command = CreateCommand(statement);
                // Each statement overwrites scalar, so the value returned comes from the last
                // statement in the batch and earlier results are discarded. An empty batch yields
                // null.
                scalar = command.ExecuteScalar();
            }
            return scalar;
        }

        /// <summary>
        /// Выполняет инструкции, содержащиеся в пакете сценариев, и возвращает первый столбец первой строки из результирующего набора.
        /// </summary>
        /// <param name="batchScript">Пакет SQL-инструкций.</param>
        /// <param name="cancellationToken">Маркер отмены для отслеживания отмены задачи.</param>
        /// <exception cref="InvalidOperationException">Соединение закрыто.</exception>
        /// <exception cref="TimeoutException">Истек период ожидания.</exception>
        /// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
        public async Task<object> ExecuteScalarAsync(string batchScript, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            IEnumerable<string> statements = BatchSplitter.GetStatements(batchScript);
            object scalar = null;
            foreach (string statement in statements)
            {
                DbCommand command = CreateCommand(statement);
                // As in ExecuteScalar, the last statement's result wins, and the token can stop
                // any of the awaited commands.
                scalar = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
            }
            return scalar;
        }

        /// <summary>
        /// Выполняет инструкции, содержащиеся в пакете сценариев, с помощью типа <see cref="CommandBehavior.Default"/>
        /// и возвращает считыватель данных.
        /// </summary>
        /// <param name="batchScript">Пакет SQL-инструкций.</param>
        /// <exception cref="InvalidOperationException">
        /// Соединение закрыто. – ИЛИ – Ошибка выполнения команды.
        /// </exception>
        /// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
        public DbDataReader ExecuteReader(string batchScript)
        {
            ThrowIfDisposed();

            IEnumerable<string> statements = BatchSplitter.GetStatements(batchScript);
            DbDataReader reader = null;
            foreach (string statement in statements)
            {
                DbCommand command = CreateCommand(statement);
                // Only the last statement's reader is returned, and an empty batch yields null.
                // The caller owns the returned reader and must dispose it.
                reader?.Dispose();
                reader = command.ExecuteReader();
            }
            return reader;
        }

        /// <summary>
        /// Выполняет инструкции, содержащиеся в пакете сценариев, с помощью типа <see cref="CommandBehavior.Default"/>
        /// и возвращает считыватель данных.
        /// </summary>
        /// <param name="batchScript">Пакет SQL-инструкций.</param>
        /// <exception cref="InvalidOperationException">Соединение закрыто.</exception>
        /// <exception cref="TimeoutException">Истек период ожидания.</exception>
        /// <exception cref="ObjectDisposedException">The object has been disposed.</exception>
        public async Task<DbDataReader> ExecuteReaderAsync(string batchScript, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            IEnumerable<string> statements = BatchSplitter.GetStatements(batchScript);
            DbDataReader reader = null;
            foreach (string statement in statements)
            {
                DbCommand command = CreateCommand(statement);
                // Each command's reader is awaited in turn, and as in the synchronous version only
                // the last reader is returned.
                reader?.Dispose();
                reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
            }
            return reader;
        }

        /// <summary>
        /// Создаёт объект <see cref="System.Data.Common.DbCommand"/> для выполнения.
        /// </summary>
        public DbCommand CreateCommand()
        {
            // Connection comes from the derived class. It must not be null here, and it must be
            // open before the command executes.
            ThrowIfDisposed();

            DbCommand command = Connection.CreateCommand();
            // The transaction is assigned only when transactions are supported. When they are
            // supported but none is open, null is assigned, so the command runs outside a
            // transaction.
            if (supportsTransaction)
            {
                command.Transaction = currentTransaction;
            }
            command.CommandTimeout = CommandTimeout;
            return command;
        }

        /// <summary>
        /// Создаёт объект <see cref="System.Data.Common.DbCommand"/> для выполнения.
        /// </summary>
        /// <param name="commandText">Текст команды SQL.</param>
        public DbCommand CreateCommand(string commandText)
        {
            ThrowIfDisposed();

            // Goes through the parameterless overload so that the command with text gets the same
            // transaction and timeout settings.
            DbCommand command = CreateCommand();
            command.CommandText = commandText;
            return command;
        }

        /// <summary>
        /// Выполняет <see cref="Tracing"/> событие.
        /// </summary>
        /// <param name="message">Сообщение для трассировки.</param>
        public void Trace(string message)
        {
            ThrowIfDisposed();

            // Messages sent through Trace always carry the Verbose level. Derived classes can
            // raise other levels by calling OnTracing with their own arguments.
            var args = new TraceEventArgs(message, TraceEventType.Verbose);
            OnTracing(args);
        }

        /// <summary>
        /// Начинает выполнение транзакции.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Попытка начать параллельную транзакцию. Параллельные транзакции не поддерживаются.
        /// </exception>
        /// <exception cref="ObjectDisposedException">Попытка выполнения метода на освобождённом объекте.</exception>
        public void BeginTransaction()
        {
            ThrowIfDisposed();
            // Only one transaction may be open at a time. Without transaction support this check
            // never fires, because currentTransaction then never leaves null.
            if (currentTransaction != null)
            {
                throw new InvalidOperationException("Попытка начать параллельную транзакцию. Параллельные транзакции "
                    + "не поддерживаются. Необходимо сначала выполнить фиксацию или откат предыдущей транзакции.");
            }

            // Without support, begin returns without opening anything, and the matching commit or
            // rollback also return early. Callers can therefore use the same begin/commit sequence
            // for every provider.
            if (!supportsTransaction)
            {
                return;
            }

            // The parameterless BeginTransaction uses the provider's default isolation level and
            // needs an open connection.
            currentTransaction = Connection.BeginTransaction();
        }

        /// <summary>
        /// Фиксирует транзакцию.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Попытка выполнить фиксацию (commit) транзакции, хотя транзакция не была начата.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Попытка выполнения метода на освобождённом объекте.
        /// </exception>
        public void CommitTransaction()
        {
            ThrowIfDisposed();

            if (!supportsTransaction)
            {
                return;
            }

            // With support, committing when no transaction was begun throws. This check comes
            // after the support check, so without support it never fires.
            if (currentTransaction == null)
            {
                throw new InvalidOperationException("Попытка выполнить фиксацию (commit) транзакции, хотя транзакция "
                    + "не была начата.");
            }

            // The order is commit, then dispose, then clear. If Commit throws, the field stays
            // set, so IsTransactionIncomplete stays true and a rollback can still be attempted.
            currentTransaction.Commit();
            currentTransaction.Dispose();
            currentTransaction = null;
        }

        /// <summary>
        /// Откатывает транзакцию.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Попытка выполнить откат (rollback) транзакции, хотя транзакция не была начата.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// Попытка выполнения метода на освобождённом объекте.
        /// </exception>
        public void RollBackTransaction()
        {
            ThrowIfDisposed();

            if (!supportsTransaction)
            {
                return;
            }

            if (currentTransaction == null)
            {
                throw new InvalidOperationException("Попытка выполнить откат (rollback) транзакции, хотя транзакция не "
                    + "была начата.");
            }

            // Follows the same sequence as commit, and once the field is cleared BeginTransaction
            // may open a new transaction.
            currentTransaction.Rollback();
            currentTransaction.Dispose();
            currentTransaction = null;
        }

        /// <summary>
        /// Возникает при трассировке сообщения.
        /// </summary>
        public event EventHandler<TraceEventArgs> Tracing = delegate { };

        /// <summary>
        /// Возникает, когда состояние соединения с базой данных изменяется.
        /// </summary>
        public event EventHandler<StateChangeEventArgs> ConnectionStateChange = delegate { };

        /// <summary>
        /// Освобождает все неуправляемые ресурсы, используемые текущим объектом.
        /// </summary>
        /// <exception cref="InvalidOperationException">Существует незафиксированная транзакция.</exception>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Disposing with an open transaction throws instead of rolling back. The
                    // disposed flag stays false, so the instance remains usable and the caller
                    // must commit or roll back before disposing again.
                    if (IsTransactionIncomplete)
                    {
                        throw new InvalidOperationException("При закрытии контекста обнаружена незафиксированная "
                        + "транзакция.");
                    }
                    // A connection supplied by the caller is left untouched; Disconnect runs only
                    // for an owned connection that is not null.
                    if (ownConnection && Connection != null)
                    {
                        Disconnect();
                    }
                }
                // From here on, every operation that calls ThrowIfDisposed fails with
                // ObjectDisposedException.
                disposed = true;
            }
        }

        /// <summary>
        /// Отсоединяет текущий объект от базы данных.
        /// </summary>
        protected abstract void Disconnect();

        /// <summary>
        /// Returns the MAX(Version) that ReadDatabaseVersion read. An empty DbVersion table yields
        /// DBNull, which is reported as an incompatible database.
        /// </summary>
        protected static object VersionOrIncompatible(object version)
        {
            if (version == null || version is DBNull)
                throw new DatabaseIncompatibleException("Не удалось прочитать версию базы данных, запрос вернул пустой результат.");
            return version;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void ThrowIfNotOwnConnection()
        {
            // Lets derived classes guard operations that need to own the connection. When the
            // connection belongs to the caller, such operations throw InvalidOperationException.
            if (!ownConnection)
            {
                throw new InvalidOperationException("Операция невозможна, так как объект подключения к базе данных не "
                + "является собственным.");
            }
        }

        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check and works
        /// when nobody has subscribed.
        /// </summary>
        protected void OnTracing(TraceEventArgs args)
        {
            Tracing(this, args);
        }

        /// <summary>
        /// The signature matches StateChangeEventHandler, so a derived class can attach this method
        /// directly to its connection's StateChange event. Changes are then forwarded with the
        /// original sender.
        /// </summary>
        protected void OnConnectionStateChange(object sender, StateChangeEventArgs e)
        {
            ConnectionStateChange(sender, e);
        }

        /// <summary>
        /// A disposable token for derived classes: disposing it calls Disconnect on the routine it
        /// was created for. This happens only once, however many times Dispose is called.
        /// </summary>
        protected sealed class ConnectObject : IDisposable
        {
            private readonly DbRoutineBase dbRoutine;
            private bool disposed;

            public ConnectObject(DbRoutineBase dbRoutine)
            {
                this.dbRoutine = dbRoutine;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            private void Dispose(bool disposing)
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        // Disconnect runs even if the routine itself has already been disposed,
                        // because no state of the routine is checked here.
                        dbRoutine.Disconnect();
                    }
                    disposed = true;
                }
            }
        }
    }
}
