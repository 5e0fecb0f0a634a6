using System.Collections.Generic;

namespace NortaVio.DbMigrator
{
	/// <summary>
	/// Пустой класс для разбиения батчей.
	/// Разбивает скрипт на список состоящий из одного скрипта.
	/// </summary>
	public sealed class EmptyBatchSplitter : IBatchSplitter
	{
		/// <summary>
		/// Создает экземпляр <see cref="EmptyBatchSplitter"/>.
		/// </summary>
		public EmptyBatchSplitter()
        {
        }

		/// <inheritdoc />
		public IEnumerable<string> GetStatements(string batchScript)
		{
			// The script is returned unchanged as a single statement, even when it is null or
			// empty.
			return new[] { batchScript };
		}
	}
}
