/*
 * Compares two table descriptions for structural equality and records why they differ in a shared
 * StringBuilder. The public Equals checks, in order, the table name, the columns, the primary key,
 * the unique keys and the foreign keys. It returns false at the first mismatch, so the writer
 * holds only that mismatch's messages. Each member set is compared in two steps. First the names
 * are diffed in both directions, then items are paired by name and handed to a dedicated comparer
 * built with the same Mode and writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NortaVio.DbSchema.Comparers
{
    /// <summary>
    ///     Сравнение двух описаний схем таблиц.
    /// </summary>
    public class TableEqualityComparer : EqualityComparerBase<Table>
    {
        /// <summary>
        /// The public constructor passes no writer of its own. Only the internal constructor lets a
        /// caller supply a StringBuilder to be shared.
        /// </summary>
        public TableEqualityComparer(ComparisonMode mode = ComparisonMode.None)
            : this(mode, null)
        {
        }

        /// <summary>
        /// The helpers below pass this same writer to the column and key comparers. Their messages
        /// and this class's summary lines therefore build up in one buffer.
        /// </summary>
        internal TableEqualityComparer(ComparisonMode mode, StringBuilder messageWriter)
            : base(mode, messageWriter)
        {
        }

        #region IEqualityComparer<Table> members

        /// <summary>
        ///     Определяет, равны ли два описания схем таблиц.
        /// </summary>
        /// <param name="x"> Левое описание схемы таблицы. </param>
        /// <param name="y"> Правое описание схемы таблицы. </param>
        /// <returns> true - если левое и правое описание схем равны, false - иначе. </returns>
        public override bool Equals(Table x, Table y)
        {
            // The same instance, including both arguments being null, counts as equal without
            // writing any message.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // When exactly one side is null the result is unequal, and no message is written for
            // this case.
            if (x == null || y == null)
            {
                return false;
            }

            // The order of the checks below decides which difference gets reported. A table with a
            // different name is rejected before its columns are ever looked at.
            if (!ObjectNameComparer.Equals(x.TableName, y.TableName))
            {
                MessageWriter.AppendLine("Имена таблиц различны.");
                return false;
            }

            if (!Equals(x.Columns, y.Columns, x.TableName))
            {
                return false;
            }

            // A fresh comparer is built for each call with the current Mode and writer. Any
            // messages it writes therefore come before the summary line added below.
            if (!new PrimaryKeyEqualityComparer(Mode, MessageWriter).Equals(x.PrimaryKey, y.PrimaryKey))
            {
                // Whichever primary key is non-null supplies the constraint name for the message.
                MessageWriter.AppendLine($"Первичный ключ {(x.PrimaryKey ?? y.PrimaryKey).ConstraintName} таблицы {x.TableName} имеет разные определения.");
                return false;
            }

            if (!Equals(x.UniqueKeys, y.UniqueKeys, x.TableName))
            {
                return false;
            }

            if (!Equals(x.ForeignKeys, y.ForeignKeys, x.TableName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Возвращает хеш-код схемы таблицы.
        /// </summary>
        /// <param name="obj"> Описание схемы таблицы. </param>
        /// <returns> Хэш-код схемы таблицы. </returns>
        public override int GetHashCode(Table obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // Only the name is hashed, through the same name comparer that Equals checks first.
            // Tables that Equals accepts therefore share a hash. A null name hashes like an empty
            // string.
            return ObjectNameComparer.GetHashCode(obj.TableName ?? string.Empty);
        }

        #endregion

        #region Private helpers

        private bool Equals(IEnumerable<Column> x, IEnumerable<Column> y, string tableName)
        {
            // The first diff reports names on the left that have no match on the right. The
            // second, with the arguments swapped, reports the reverse. Both must be empty before
            // any columns are paired.
            var diff = DiffNamedObects(x.Select(i => i.ColumnName), y.Select(i => i.ColumnName));
            if (diff.Any())
            {
                MessageWriter.AppendLine($"Следующие колонки есть в левой таблице, но отсутствуют в правой: {string.Join(", ", diff)}.");
                return false;
            }

            diff = DiffNamedObects(y.Select(i => i.ColumnName), x.Select(i => i.ColumnName));
            if (diff.Any())
            {
                MessageWriter.AppendLine($"Следующие колонки есть в правой таблице, но отсутствуют в левой: {string.Join(", ", diff)}.");
                return false;
            }

            // Null names become the empty string so they can serve as dictionary keys. Two
            // left-hand columns whose names collide under the name comparer make ToDictionary
            // throw ArgumentException.
            var xDictionary = x.ToDictionary(i => i.ColumnName ?? string.Empty, (IEqualityComparer<string>)ObjectNameComparer);
            var cm = new ColumnEqualityComparer(Mode, MessageWriter);
            foreach (var item in y)
            {
                // This lookup relies on both diffs above having found no missing name. Otherwise
                // the indexer would throw KeyNotFoundException.
                var xItem = xDictionary[item.ColumnName ?? string.Empty];
                if (!cm.Equals(xItem, item))
                {
                    MessageWriter.AppendLine($"Колонка {xItem.ColumnName} таблицы {tableName} имеет разные определения.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unique keys follow the same pattern as columns, keyed by constraint name.
        /// </summary>
        private bool Equals(IEnumerable<UniqueKey> x, IEnumerable<UniqueKey> y, string tableName)
        {
            var diff = DiffNamedObects(x.Select(i => i.ConstraintName), y.Select(i => i.ConstraintName));
            if (diff.Any())
            {
                MessageWriter.AppendLine($"Следующие уникальные ключи есть в левой таблице, но отсутствуют в правой: {string.Join(", ", diff)}.");
                return false;
            }

            diff = DiffNamedObects(y.Select(i => i.ConstraintName), x.Select(i => i.ConstraintName));
            if (diff.Any())
            {
                MessageWriter.AppendLine($"Следующие уникальные ключи есть в правой таблице, но отсутствуют в левой: {string.Join(", ", diff)}.");
                return false;
            }

            var xDictionary = x.ToDictionary(i => i.ConstraintName ?? string.Empty, (IEqualityComparer<string>)ObjectNameComparer);
            var cm = new UniqueKeyEqualityComparer(Mode, MessageWriter);
            foreach (var item in y)
            {
                var xItem = xDictionary[item.ConstraintName ?? string.Empty];
                if (!cm.Equals(xItem, item))
                {
                    MessageWriter.AppendLine($"Уникальный ключ {xItem.ConstraintName} таблицы {tableName} имеет разные определения.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Foreign keys follow the same pattern, keyed by constraint name.
        /// </summary>
        private bool Equals(IEnumerable<ForeignKey> x, IEnumerable<ForeignKey> y, string tableName)
        {
            var diff = DiffNamedObects(x.Select(i => i.ConstraintName), y.Select(i => i.ConstraintName));
            if (diff.Any())
            {
                MessageWriter.AppendLine($"Следующие внешние ключи есть в левой таблице, но отсутствуют в правой: {string.Join(", ", diff)}.");
                return false;
            }

            diff = DiffNamedObects(y.Select(i => i.ConstraintName), x.Select(i => i.ConstraintName));
            if (diff.Any())
            {
                MessageWriter.AppendLine($"Следующие внешние ключи есть в правой таблице, но отсутствуют в левой: {string.Join(", ", diff)}.");
                return false;
            }

            var xDictionary = x.ToDictionary(i => i.ConstraintName ?? string.Empty, (IEqualityComparer<string>)ObjectNameComparer);
            var cm = new ForeignKeyEqualityComparer(Mode, MessageWriter);
            foreach (var item in y)
            {
                var xItem = xDictionary[item.ConstraintName ?? string.Empty];
                if (!cm.Equals(xItem, item))
                {
                    MessageWriter.AppendLine($"Внешний ключ {xItem.ConstraintName} таблицы {tableName} имеет разные определения.");
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
