using System.Collections.Generic;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Необходим для разбиения скрипта на отдельные выражения (<see cref="GoBatchSplitter">пакеты</see>), исполняемые как единое целое.
    /// </summary>
    public interface IBatchSplitter
    {
        /// <summary>
        /// Возвращает список скриптов, исполняемых последовательно.
        /// </summary>
        /// <param name="batchScript">Определяет пакет сценария SQL.</param>
        /// <returns>Возвращает список скриптов, исполняемых последовательно.</returns>
        /// <seealso cref="System.Data.Common.DbCommand.CommandText"/>
        IEnumerable<string> GetStatements(string batchScript);
    }
}
