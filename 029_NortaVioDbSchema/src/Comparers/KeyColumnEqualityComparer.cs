using System;
using System.Text;

namespace NortaVio.DbSchema.Comparers
{
    /// <summary>Средство сравнения ключевых колонок таблицы на эквивалентность.</summary>
    public class KeyColumnEqualityComparer : EqualityComparerBase<KeyColumn>
    {
        /// <summary>Инициализирует экземпляр класса <see cref="KeyColumnEqualityComparer" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        public KeyColumnEqualityComparer(ComparisonMode mode = ComparisonMode.None)
            : this(mode, messageWriter: null)
        {
        }

        /// <summary>Инициализирует экземпляр класса <see cref="KeyColumnEqualityComparer" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        /// <param name="messageWriter">Средство записи сообщений об ошибке.</param>
        internal KeyColumnEqualityComparer(ComparisonMode mode, StringBuilder messageWriter)
            : base(mode, messageWriter)
        {
        }

        /// <inheritDoc />
        public override Boolean Equals(KeyColumn x, KeyColumn y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if ((x == null) || (y == null))
                return false;

            // A key column matches only when both the name and the position agree, so the same
            // columns in a different order count as different.
            if (!ObjectNameComparer.Equals(x.ColumnName, y.ColumnName))
                return false;
            if (x.OrdinalPosition != y.OrdinalPosition)
                return false;

            return true;
        }

        /// <inheritDoc />
        public override Int32 GetHashCode(KeyColumn obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            // Only the name goes into the hash, so two columns with equal names but different
            // positions collide, and Equals then tells them apart.
            return ObjectNameComparer.GetHashCode(obj.ColumnName ?? String.Empty);
        }
    }
}
