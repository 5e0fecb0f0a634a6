using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Data.Common;
using System.Data.SqlClient;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Предоставляет рутину для доступа к базе данных <c>Microsoft SQL Server</c>.
    /// </summary>
    public class MssqlRoutine : MssqlRoutineBase
    {
        #region Поля

        private SqlConnection connection;

        #endregion


        #region Конструктор

        /// <summary>
        /// Инициализирует экземпляр класса <see cref="MssqlRoutine"/>.
        /// </summary>
        /// <param name="connectionString">Строка соединения с базой данных.</param>
        /// <param name="targetDatabase">База данных, используемая для подключения.</param>
        /// <param name="batchSplitter">Разделитель пакетов.</param>
        public MssqlRoutine(string connectionString, string targetDatabase, IBatchSplitter batchSplitter = null) :
            base(connectionString, targetDatabase, batchSplitter, true) { }

        /// <summary>
        /// Инициализирует экземпляр класса <see cref="MssqlRoutine"/>.
        /// </summary>
        /// <param name="connection">
        /// <see cref="SqlConnection"/>, открытый для использования рутиной.
        /// </param>
        /// <param name="batchSplitter">Разделитель пакетов.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="connection"/> равен <c>null</c>.
        /// </exception>
        public MssqlRoutine(SqlConnection connection, IBatchSplitter batchSplitter = null) :
            base(connection?.ConnectionString, connection?.Database, batchSplitter, false)
        {
            // The base constructor runs first with null-conditional reads, so a null connection
            // reaches this line and is rejected here; false tells the base the connection is not
            // owned by this routine.
            this.connection = connection ??
                throw new ArgumentNullException(nameof(connection));
        }

        #endregion


        #region Методы и свойства

        /// <summary>
        /// Возвращает соединение, используемое при создании команды <see cref="DbCommand"/>.
        /// </summary>
        public override DbConnection Connection => connection;

        /// <inheritdoc cref="DbConnection.DataSource"/>
        public override string DataSource => connection.DataSource;

        /// <summary>
        /// Содержит логику, связанную с установкой соединения с базой данных.
        /// </summary>
        public override IDisposable Connect()
        {
            ThrowIfDisposed();

            // A non-null connection means either an earlier Connect or a caller-supplied
            // connection, so a second connection is never opened over it.
            if (connection != null)
                throw new InvalidOperationException("Соединение уже создано.");

            connection = new SqlConnection(ConnectionString);
            // Handlers are attached before Open so state changes and server messages raised during
            // opening are also observed.
            connection.InfoMessage += ConnectionInfoMessage;
            connection.StateChange += OnConnectionStateChange;
            try
            {
                connection.Open();
            }
            catch
            {
                Disconnect();
                throw;
            }

            // Disposing the returned object is the path by which this connection is closed.
            return new ConnectObject(this);
        }

        /// <summary>
        /// Содержит логику, связанную с установкой соединения с базой данных.
        /// </summary>
        /// <param name="cancellationToken">
        /// Токен отмены, который может быть использован для отмены асинхронной операции.
        /// </param>
        public override async Task<IDisposable> ConnectAsync(CancellationToken cancellationToken)
        {
            ThrowIfDisposed();

            if (connection != null)
                throw new InvalidOperationException("Соединение уже создано.");

            connection = new SqlConnection(ConnectionString);
            connection.InfoMessage += ConnectionInfoMessage;
            connection.StateChange += OnConnectionStateChange;
            // The connection field is already set before the await; if opening fails or is
            // cancelled the connection is released and the field cleared so a later Connect can retry.
            try
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                Disconnect();
                throw;
            }

            return new ConnectObject(this);
        }

        /// <inheritdoc cref="DbConnection.ChangeDatabase(string)"/>
        public override void ChangeDatabase(string databaseName)
        {
            ThrowIfDisposed();
            connection.ChangeDatabase(databaseName);
        }

        /// <summary>
        /// Изменяет текущую базу данных для открытого соединения.
        /// </summary>
        /// <param name="databaseName">Имя базы данных.</param>
        /// <param name="cancellationToken">
        /// Токен отмены, который может быть использован для отмены асинхронной операции.
        /// </param>
        public override Task ChangeDatabaseAsync(string databaseName, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            // The synchronous call is used here; the cancellation token is not observed and the
            // returned task is already complete.
            connection.ChangeDatabase(databaseName);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Закрывает соединение и освобождает ресурсы.
        /// </summary>
        protected override void Disconnect()
        {
            // Only a connection created by this routine is closed here; one passed in by the
            // caller stays under the caller's control.
            ThrowIfNotOwnConnection();

            if (connection == null)
                throw new InvalidOperationException("Соединение не существует.");

            // Closing with an open transaction would let the server roll it back silently, so the
            // close is refused instead.
            if (IsTransactionIncomplete)
                throw new InvalidOperationException(
                    "При закрытии соединения обнаружена незафиксированная транзакция.");

            // Handlers are detached before disposal so the closing state change is not forwarded
            // and the routine is not kept referenced by the connection.
            connection.InfoMessage -= ConnectionInfoMessage;
            connection.StateChange -= OnConnectionStateChange;
            connection.Close();
            connection.Dispose();
            // Clearing the field allows a later Connect to create a new connection.
            connection = null;
        }

        private void ConnectionInfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            // Each SqlError in an info message becomes a separate verbose trace event; an empty
            // collection produces no events.
            foreach (SqlError error in e.Errors)
            {
                var args = new TraceEventArgs(error.Message, TraceEventType.Verbose);
                OnTracing(args);
            }
        }

        #endregion
    }
}
