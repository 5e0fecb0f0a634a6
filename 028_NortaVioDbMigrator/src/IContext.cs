using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Execution context handed to scripts and migrations; ExecuteNonQuery, ExecuteScalar and
    /// ExecuteReader take batch scripts rather than single statements.
    /// </summary>
    public interface IContext
    {
        DbConnection Connection { get; }

        string DatabaseName { get; }

        int ExecuteNonQuery(string batchScript);

        Task<int> ExecuteNonQueryAsync(string batchScript, CancellationToken cancellationToken);

        object ExecuteScalar(string batchScript);

        Task<object> ExecuteScalarAsync(string batchScript, CancellationToken cancellationToken);

        DbDataReader ExecuteReader(string batchScript);

        Task<DbDataReader> ExecuteReaderAsync(string batchScript, CancellationToken cancellationToken);

        /// <summary>Создает и возвращает готовую к исполнению команду, связанную с текущим соединением.</summary>
        /// <returns>Возвращает готовую к исполнению команду, связанную с текущим соединением.</returns>
        DbCommand CreateCommand();

        /// <summary>Создает и возвращает готовую к исполнению команду, связанную с текущим соединением и транзакцией (текущей или по умолчанию).</summary>
        /// <param name="commandText">SQL -запрос, содержимое свойства <see cref="DbCommand.CommandText"/>.</param>
        /// <returns>Возвращает готовую к исполнению команду, связанную с текущим соединением  и текущей или по умолчанию транзакцией.</returns>
        DbCommand CreateCommand(string commandText);

        /// <summary>
        /// Writes a message to the routine's tracing output.
        /// </summary>
        void Trace(string message);
    }
}
