using System;
using System.Text;

namespace NortaVio.DbSchema.Comparers
{
    /// <summary>Средство сравнения внешних ключей таблицы на эквивалентность.</summary>
    public class ForeignKeyEqualityComparer : KeyEqualityComparerBase<ForeignKey>
    {
        /// <summary>Инициализирует экземпляр класса <see cref="ForeignKeyEqualityComparer" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        public ForeignKeyEqualityComparer(ComparisonMode mode = ComparisonMode.None)
            : this(mode, messageWriter: null)
        {
        }

        /// <summary>Инициализирует экземпляр класса <see cref="ForeignKeyEqualityComparer" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        /// <param name="messageWriter">Средство записи сообщений об ошибке.</param>
        internal ForeignKeyEqualityComparer(ComparisonMode mode, StringBuilder messageWriter)
            : base(mode, messageWriter)
        {
        }

        /// <inheritDoc />
        public override Boolean Equals(ForeignKey x, ForeignKey y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if ((x == null) || (y == null))
                return false;

            // The base comparison checks the constraint name and the key columns before the
            // referenced unique key is looked at.
            if (!base.Equals(x, y))
                return false;

            // This calls the private overload for ForeignKeyUnique. A difference found there
            // writes no message.
            if (!Equals(x.Unique, y.Unique))
                return false;

            return true;
        }

        private Boolean Equals(ForeignKeyUnique x, ForeignKeyUnique y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if ((x == null) || (y == null))
                return false;

            // TableSchema is compared unless schema names are ignored by the comparison mode.
            if (!Mode.HasFlag(ComparisonMode.IgnoreSchemaName)
                && !ObjectNameComparer.Equals(x.TableSchema, y.TableSchema))
                return false;
            if (!ObjectNameComparer.Equals(x.TableName, y.TableName))
                return false;
            if (!ObjectNameComparer.Equals(x.UniqueConstraintName, y.UniqueConstraintName))
                return false;
            // Rule names are compared ignoring case in every mode, independent of the object name
            // setting.
            if (!String.Equals(x.UpdateRule, y.UpdateRule, StringComparison.OrdinalIgnoreCase))
                return false;
            if (!String.Equals(x.DeleteRule, y.DeleteRule, StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }
    }
}
