using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Определяет метод <see cref="ExecuteAsync"/>, который необходимо выполнить при миграции.
    /// </summary>
    public interface IMigrationAsync
    {
        /// <summary>
        /// Метод вызывается при миграции БД.
        /// </summary>
        /// <param name="ctx">Контекст выполнения.</param>
        /// <param name="package">Ссылка на объект <see cref="MigrationPackage"/>.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        Task ExecuteAsync(IContext ctx, MigrationPackage package, CancellationToken cancellationToken);
    }
}
