using System;
using System.Linq;
using System.Text;

namespace NortaVio.DbSchema.Comparers
{
    /// <summary>Средство сравнения описания схем на эквивалентность.</summary>
    public class SchemaEqualityComparer : EqualityComparerBase<Schema>
    {
        /// <summary>Инициализирует экземпляр класса <see cref="SchemaEqualityComparer" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        public SchemaEqualityComparer(ComparisonMode mode = ComparisonMode.None)
            : this(mode, messageWriter: null)
        {
        }

        /// <summary>Инициализирует экземпляр класса <see cref="SchemaEqualityComparer" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        /// <param name="messageWriter">Средство записи сообщений об ошибке.</param>
        internal SchemaEqualityComparer(ComparisonMode mode, StringBuilder messageWriter)
            : base(mode, messageWriter)
        {
        }

        /// <inheritDoc />
        public override Boolean Equals(Schema x, Schema y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if ((x == null) || (y == null))
                return false;

            // With IgnoreSchemaName set, schemas with different names can still compare equal on
            // their contents alone.
            if (!Mode.HasFlag(ComparisonMode.IgnoreSchemaName) && !ObjectNameComparer.Equals(x.SchemaName, y.SchemaName))
            {
                MessageWriter.AppendLine("Имена схем различны.");
                return false;
            }

            // Tables are matched by name through the mode's comparer. The check runs in both
            // directions, so each side's extra tables are reported separately.
            var primaryKeys = DiffNamedObects(x.Tables.Select(i => i.TableName), y.Tables.Select(i => i.TableName));
            if (primaryKeys.Any())
            {
                MessageWriter.AppendLine($"Следующие таблицы есть в левой схеме, но отсутствуют в правой: {String.Join(", ", primaryKeys)}.");
                return false;
            }

            var secondaryKeys = DiffNamedObects(y.Tables.Select(i => i.TableName), x.Tables.Select(i => i.TableName));
            if (secondaryKeys.Any())
            {
                MessageWriter.AppendLine($"Следующие таблицы есть в правой схеме, но отсутствуют в левой: {String.Join(", ", secondaryKeys)}.");
                return false;
            }

            if (x.Tables.Count() != y.Tables.Count())
            {
                MessageWriter.AppendLine("Количество таблиц в схемах различно.");
                return false;
            }

            // Tables in x whose names are equal under the comparer, for example "T" and "t" in
            // case-insensitive mode, are grouped and the first of each group is used.
            var xTables = x.Tables.GroupBy(i => i.TableName ?? String.Empty, ObjectNameComparer).ToDictionary(g => g.Key, g => g.First(), ObjectNameComparer);
            var tableComparer = new TableEqualityComparer(Mode, MessageWriter);
            foreach (var yTable in y.Tables)
            {
                // The lookup cannot miss here, because both difference checks above have already
                // proved that the two name sets match.
                var xTable = xTables[yTable.TableName ?? String.Empty];
                if (!tableComparer.Equals(xTable, yTable))
                {
                    // This line is added after whatever the table comparer wrote, so the message
                    // reads from the inner detail out to the table.
                    MessageWriter.AppendLine($"Таблица {xTable.TableName} имеет разные определения в схемах.");
                    return false;
                }
            }

            return true;
        }

        /// <inheritDoc />
        public override Int32 GetHashCode(Schema obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            // Only the schema name is hashed; with IgnoreSchemaName differently named schemas can be
            // equal, so a constant is returned.
            if (Mode.HasFlag(ComparisonMode.IgnoreSchemaName))
                return 0;
            return ObjectNameComparer.GetHashCode(obj.SchemaName ?? String.Empty);
        }
    }
}
