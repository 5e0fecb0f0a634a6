/*
 * Splits a SQL script into statements at lines holding only GO, in any case, optionally followed
 * by a "--" comment, and drops blank pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace NortaVio.DbMigrator
{
	/// <summary>
	/// Класс для разбиения батчей по 'GO'.
	/// </summary>
	public sealed class GoBatchSplitter : IBatchSplitter
	{
		private readonly Regex regexDelimeter;

		/// <summary>
		/// Создает экземпляр <see cref="GoBatchSplitter" />.
		/// </summary>
		public GoBatchSplitter()
        {
            // Consecutive GO lines form one delimiter along with the preceding line break; for
            // example, "A\nGO\ngo -- x\nB" yields "A" and "B".
            const string delimeter = @"(\r\n|\n|^)" +
                @"(( |\t)*GO( |\t)*(--.*)?(\r\n|\n|$))+";

            this.regexDelimeter = new Regex(
                delimeter,
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
        }

        /// <inheritdoc cref="IBatchSplitter.GetStatements(string)"/>
        public IEnumerable<string> GetStatements(string batchScript)
        {
			var statements = this.regexDelimeter
									.Split(batchScript)
									.Where(i => i.Trim().Length > 0);
			return statements;
        }

	}
}
