/*
 * Decides whether two Column descriptions match and, on the first mismatch, appends one
 * explanatory line to the base class's message writer, which the internal constructor lets a
 * caller share. Checks run in a fixed order: name, default value, nullability, then the type with
 * its length, precision, scale and datetime precision. The first check that differs ends the call
 * with false. Name and default follow the mode's case rule through ObjectNameComparer.
 */
using System;
using System.Text;

namespace NortaVio.DbSchema.Comparers
{
    /// <summary>Средство сравнения колонок таблицы на эквивалентность.</summary>
    public class ColumnEqualityComparer : EqualityComparerBase<Column>
    {
        /// <summary>Инициализирует экземпляр класса <see cref="ColumnEqualityComparer" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        public ColumnEqualityComparer(ComparisonMode mode = ComparisonMode.None)
            : this(mode, messageWriter: null)
        {
        }

        /// <summary>Инициализирует экземпляр класса <see cref="ColumnEqualityComparer" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        /// <param name="messageWriter">Средство записи сообщений об ошибке.</param>
        internal ColumnEqualityComparer(ComparisonMode mode, StringBuilder messageWriter)
            : base(mode, messageWriter)
        {
        }

        /// <inheritDoc />
        public override Boolean Equals(Column x, Column y)
        {
            // The same instance, or both null, counts as equal without writing a message; a null
            // on only one side returns false, also without a message.
            if (ReferenceEquals(x, y))
                return true;
            if ((x == null) || (y == null))
                return false;

            // Names use ObjectNameComparer, so they ignore case only under
            // ObjectNameCaseInsensitive. Each failed check appends one line and returns, so a call
            // reports at most the first difference.
            if (!ObjectNameComparer.Equals(x.ColumnName, y.ColumnName))
            {
                MessageWriter.AppendLine("Имена колонок различны.");
                return false;
            }

            // The default value is compared with the name comparer too, so its case rule follows
            // the mode; IgnoreColumnDefaultValues skips this check entirely.
            if (!Mode.HasFlag(ComparisonMode.IgnoreColumnDefaultValues) && !ObjectNameComparer.Equals(x.ColumnDefault, y.ColumnDefault))
            {
                MessageWriter.AppendLine($"Различные значения по умолчанию для колонки {x.ColumnName}.");
                return false;
            }

            // Nullability and the data type are compared ignoring case in every mode.
            if (!String.Equals(x.IsNullable, y.IsNullable, StringComparison.OrdinalIgnoreCase))
            {
                MessageWriter.AppendLine($"Для колонки {x.ColumnName} различается признак IS_NULLABLE.");
                return false;
            }

            // Nullable sizes compare by value, with null equal only to null. For example,
            // varchar(50) against varchar(100) fails on CharacterMaximumLength even though
            // DataType matches.
            if (!String.Equals(x.DataType, y.DataType, StringComparison.OrdinalIgnoreCase)
                || x.CharacterMaximumLength != y.CharacterMaximumLength || x.NumericPrecision != y.NumericPrecision
                || x.NumericScale != y.NumericScale || x.DatetimePrecision != y.DatetimePrecision)
            {
                MessageWriter.AppendLine($"Для колонки {x.ColumnName} различается тип данных.");
                return false;
            }

            return true;
        }

        /// <inheritDoc />
        public override Int32 GetHashCode(Column obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            // Only the name is hashed, with null treated as an empty string, so columns that
            // Equals accepts always hash alike.
            return ObjectNameComparer.GetHashCode(obj.ColumnName ?? String.Empty);
        }
    }
}
