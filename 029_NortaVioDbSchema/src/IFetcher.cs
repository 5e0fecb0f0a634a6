using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DbSchema
{
    /// <summary>
    /// Contract for reading a schema description from a live connection, with a blocking and a
    /// cancellable asynchronous form that take the same connection and schema name.
    /// </summary>
    public interface IFetcher
    {
        /// <summary>
        /// Загружает описание схемы БД из указанной БД.
        /// </summary>
        /// <param name="connection">
        /// Подключение к БД
        /// </param>
        /// <param name="schemaName">
        /// Имя схемы в БД.
        /// </param>
        /// <returns>
        /// Описание схемы
        /// </returns>
        Schema Fetch(DbConnection connection, string schemaName);

        /// <summary>
        /// Загружает описание схемы БД из указанной БД.
        /// </summary>
        /// <param name="connection">
        /// Подключение к БД
        /// </param>
        /// <param name="schemaName">
        /// Имя схемы в БД.
        /// </param>
        /// <param name="cancellationToken">
        ///    A <see cref="CancellationToken" />, который может использоваться для отмены операции.
        /// </param>
        /// <returns>
        /// Задачу, которая представляет асинхронное выполнение операции.
        /// </returns>
        /// <exception cref="TaskCanceledException">
        /// Выдается, если операция была отменена.
        /// </exception>
        Task<Schema> FetchAsync(DbConnection connection, string schemaName, CancellationToken cancellationToken);
    }
}
