namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Определяет метод <see cref="Execute"/>, который необходимо выполнить при миграции.
    /// </summary>
    public interface IMigration
    {
        /// <summary>
        /// Метод вызывается при миграции БД.
        /// </summary>
        /// <param name="ctx">Контекст выполнения.</param>
        /// <param name="package">Ссылка на объект <see cref="MigrationPackage"/>.</param>
        void Execute(IContext ctx, MigrationPackage package);
    }
}
