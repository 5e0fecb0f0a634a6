using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Класс, реализующий работу с базой данных Microsoft SQL Server.
    /// </summary>
    public class MssqlRoutine2 : MssqlRoutineBase
    {
        /// <summary>
        /// Null until Connect or ConnectAsync opens a connection, or set by the constructor to a
        /// connection supplied by the caller. Disconnect sets it back to null.
        /// </summary>
        private SqlConnection connection;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MssqlRoutine2" />.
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
        /// как <see cref="System.Diagnostics.TraceLevel" />. Служебные
        /// сообщения SQL-сервера, которые могут быть получены из обработчика
        /// события SqlConnection.InfoMessage, логируются с уровнем
        /// <see cref="System.Diagnostics.TraceLevel" />.
        /// </para>
        /// </remarks>
        public MssqlRoutine2(string connectionString, string targetDatabase,
            IBatchSplitter batchSplitter = null)
            : base(connectionString, targetDatabase, batchSplitter, true)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MssqlRoutine2" />.
        /// </summary>
        /// <param name="connection">Соединение с сервером MS SQL.</param>
        /// <param name="batchSplitter">
        /// Объект, используемый для разделения исполняемой инструкции SQL на пакеты. Если передана пустая ссылка, будет использован <see cref="GoBatchSplitter" />.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Параметр <paramref name="connection" /> содержит пустую ссылку.
        /// </exception>
        /// <remarks>
        /// <para>
        /// Данные, которые возвращаются самими командами SQL-запросов, логируются как <see cref="System.Diagnostics.TraceLevel" />. Служебные сообщения SQL-сервера, которые могут быть получены из обработчика события SqlConnection.InfoMessage, логируются с уровнем <see cref="System.Diagnostics.TraceLevel" />.
        /// </para>
        /// </remarks>
        public MssqlRoutine2(SqlConnection connection, IBatchSplitter batchSplitter = null)
            : base(connection?.ConnectionString, connection?.Database, batchSplitter, false)
        {
            // The base constructor runs first and receives null for the connection string when
            // connection is null. The base then throws ArgumentNullException naming
            // connectionString, so this check is reached only if the base accepts that value.
            this.connection = connection ??
                throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Возвращает  объект  <see cref="DbConnection" />,
        /// который представляет подключение к источнику данных.
        /// </summary>
        public override DbConnection Connection => connection;

        /// <summary>
        /// Возвращает имя источника данных (экземпляр сервера).
        /// </summary>
        public override string DataSource => connection.DataSource;

        #region DbRoutineBase interface members

        /// <summary>
        /// Подключается  к  источнику данных.
        /// </summary>
        /// <returns>
        /// Экземпляр объекта, реализующего интерфейс <see cref="IDisposable" />
        /// и находящегося в рабочем состоянии при открытом подключении.
        /// </returns>
        public override IDisposable Connect()
        {
            // A second Connect would replace the open connection and leave its event handlers
            // attached. It is also refused when the connection came from the caller, because that
            // constructor already set the field.
            ThrowIfDisposed();

            if (connection != null)
            {
                throw new InvalidOperationException("Соединение уже создано.");
            }

            // The handlers are attached before Open, so messages and state changes raised while
            // opening are also logged.
            connection = new SqlConnection(ConnectionString);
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

            // The returned object is the caller's handle on this connection. Disconnect, which it
            // presumably calls, requires that this instance owns the connection.
            return new ConnectObject(this);
        }

        /// <summary>
        /// Асинхронно подключается к источнику данных.
        /// </summary>
        /// <param name="cancellationToken">
        /// Маркер для наблюдения за запросами об отмене.
        /// </param>
        /// <returns>
        /// Задача, возвращающая экземпляр объекта, реализующего интерфейс
        /// <see cref="IDisposable" /> и находящегося в рабочем состоянии при
        /// открытом подключении.
        /// </returns>
        public override async Task<IDisposable> ConnectAsync(CancellationToken cancellationToken)
        {
            // Same preconditions as Connect: the instance is not disposed and no connection exists
            // yet.
            ThrowIfDisposed();

            if (connection != null)
            {
                throw new InvalidOperationException("Соединение уже создано.");
            }

            connection = new SqlConnection(ConnectionString);
            connection.InfoMessage += ConnectionInfoMessage;
            connection.StateChange += OnConnectionStateChange;
            // If opening fails or is cancelled, the unopened connection is released and the field
            // is reset, so a later Connect can try again.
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

        /// <summary>
        /// Requires an existing connection. Before Connect, or after Disconnect, the field is null
        /// and this throws NullReferenceException.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
            ThrowIfDisposed();
            connection.ChangeDatabase(databaseName);
        }

        /// <summary>
        /// SqlConnection has no asynchronous ChangeDatabase, so the switch runs synchronously and
        /// ignores cancellationToken. It returns a completed task.
        /// </summary>
        public override Task ChangeDatabaseAsync(string databaseName, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            connection.ChangeDatabase(databaseName);
            return Task.CompletedTask;
        }

        #endregion DbRoutineBase

        /// <summary>
        /// Only a connection this instance created itself is closed. A connection supplied by the
        /// caller stays under the caller's control.
        /// </summary>
        protected override void Disconnect()
        {
            ThrowIfNotOwnConnection();

            if (connection == null)
            {
                throw new InvalidOperationException("Соединение не существует.");
            }

            // Closing with a transaction still open would let the server roll it back silently.
            // Throwing here leaves the connection open so the caller can commit or roll back
            // first.
            if (IsTransactionIncomplete)
            {
                throw new InvalidOperationException(
                    "При закрытии соединения обнаружена незафиксированная транзакция.");
            }

            // The handlers are detached before Close, so the Closed state change is not reported
            // back through this instance.
            connection.InfoMessage -= ConnectionInfoMessage;
            connection.StateChange -= OnConnectionStateChange;
            connection.Close();
            connection.Dispose();
            // Resetting to null lets Connect be called again on this instance.
            connection = null;
        }

        /// <summary>
        /// SqlClient delivers server PRINT output and low-severity messages through InfoMessage.
        /// Each one is traced at Verbose level, so it does not appear as an error.
        /// </summary>
        private void ConnectionInfoMessage(object sender, SqlInfoMessageEventArgs e)
        {
            foreach (object item in e.Errors)
            {
                var args = new TraceEventArgs(((SqlError)item).Message, System.Diagnostics.TraceEventType.Verbose);
                OnTracing(args);
            }
        }
    }
}
