namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Определяет значения, задающие режимы развертывания БД.
    /// </summary>
    public enum DeployMode
    {
        /// <summary>
        /// Создать новую БД. Если БД существует, она будет удалена.
        /// </summary>
        CreateNew = 0,

        /// <summary>
        /// Обновить существующую БД.
        /// </summary>
        UpgradeExisting = 1,

        /// <summary>
        /// Загрузить скрипт заполнения и подготовить новую БД к работе.
        /// </summary>
        BeginUseEmpty = 2
    }
}
