using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Представляет базовый интерфейс для всех скриптовых сценариев.
    /// </summary>
    public interface IUnit
    {
        /// <summary>
        /// Возвращает полное имя загруженного ресурса, который соответствует данному объекту типа <see cref="IUnit"/>.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Возвращает вид данного объекта типа <see cref="IUnit"/>.
        /// </summary>
        UnitKind Kind { get; }

        /// <summary>
        /// Возвращает версию данного объекта типа <see cref="IUnit"/>.
        /// </summary>
        /// <remarks>
        /// Чтобы определить, является ли данный объект типа <see cref="IUnit"/> скриптом создания БД, обратитесь к свойству <see cref="Kind"/>.
        /// Свойство <see cref="Version"/> не может использоваться для этого определения.
        /// </remarks>
        int Version { get; }

        /// <summary>
        /// Выполняет скрипт.
        /// </summary>
        /// <param name="ctx">Ссылка на объект, который задает параметры выполнения скрипта.</param>
        /// <exception cref="T:System.Data.Common.DbException">Произошла одна или несколько ошибок, возникших при исполнении скрипта, включая выполнение команд в пакетном режиме.</exception>
        void Execute(IContext ctx);

        /// <summary>
        /// Асинхронно выполняет скрипт.
        /// </summary>
        /// <param name="ctx">Ссылка на объект, который задает параметры выполнения скрипта.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <exception cref="T:System.Data.Common.DbException">Произошла одна или несколько ошибок, возникших при исполнении скрипта, включая выполнение команд в пакетном режиме.</exception>
        Task ExecuteAsync(IContext ctx, CancellationToken cancellationToken);

        /// <summary>
        /// Выполняет скрипт.
        /// </summary>
        /// <param name="ctx">Ссылка на объект, который задает параметры выполнения скрипта.</param>
        /// <returns>Возвращает первый столбец первой строки результирующего набора, полученного при выполнении запроса. Остальные столбцы или строки игнорируются.</returns>
        /// <exception cref="T:System.Data.Common.DbException">Произошла одна или несколько ошибок, возникших при исполнении скрипта, включая выполнение команд в пакетном режиме.</exception>
        object ExecuteScalar(IContext ctx);

        /// <summary>
        /// Асинхронно выполняет скрипт.
        /// </summary>
        /// <param name="ctx">Ссылка на объект, который задает параметры выполнения скрипта.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>Возвращает первый столбец первой строки результирующего набора, полученного при выполнении запроса. Остальные столбцы или строки игнорируются.</returns>
        /// <exception cref="T:System.Data.Common.DbException">Произошла одна или несколько ошибок, возникших при исполнении скрипта, включая выполнение команд в пакетном режиме.</exception>
        Task<object> ExecuteScalarAsync(IContext ctx, CancellationToken cancellationToken);
    }
}
