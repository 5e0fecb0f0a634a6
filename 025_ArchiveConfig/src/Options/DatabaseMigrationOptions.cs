using NortaVio.DbMigrator;
using Archive.Config.Models;

namespace Archive.Config.Options
{
    internal class DatabaseMigrationOptions
    {
        /// <summary>
        /// Строка подключения в формате указанного провайдера
        /// </summary>
        public required string ConnectionStringRaw { get; set; }

        /// <summary>
        /// Строка подключения в формате указанного провайдера
        /// </summary>
        public string? TargetDatabaseRaw { get; set; }

        /// <summary>
        /// Путь к zip архиву с миграцией
        /// </summary>
        public required string MigrationPackagePath { get; set; }

        /// <summary>
        /// Режим развертывания/обновления пакета.
        /// По умолчанию используется Upgrade.
        /// </summary>
        public DeployMode DeployMode { get; set; } = DeployMode.UpgradeExisting;

        /// <summary>
        /// Восстановить версию пакета. 
        /// Используется, если при попытке обновления произошла ошибка после сохранения состояния в таблицу версии.
        /// </summary>
        public bool Repair { get; set; }

        /// <summary>
        /// Таймаут подключения
        /// </summary>
        public int ConnectionTimeout { get; set; }

        /// <summary>
        /// Версия развертывания
        /// </summary>
        public int? DeployVersion { get; set; }

        /// <summary>
        /// Определяет тип СУБД, к которой выполняется подключение (например, PostgreSQL или Oracle).
        /// </summary>
        public DatabaseProvider DatabaseProvider { get; set; } = DatabaseProvider.PostgreSql;
    }
}
