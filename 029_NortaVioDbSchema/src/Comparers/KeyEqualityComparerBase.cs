/*
 * Shared equality for primary, unique and foreign keys: two keys match when their constraint names
 * are equal under the mode's name comparer and they hold the same key columns in any list order.
 * Column matching goes through a KeyColumnEqualityComparer built with the same mode and message
 * writer, and nothing here writes a message. Hashing uses only the constraint name, which equal
 * keys always share.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NortaVio.DbSchema.Comparers
{
    /// <summary>Средство сравнения ключей таблицы на эквивалентность.</summary>
    public abstract class KeyEqualityComparerBase<T> : EqualityComparerBase<T>
        where T : KeyBase
    {
        /// <summary>Инициализирует экземпляр класса <see cref="KeyEqualityComparerBase{T}" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        /// <param name="messageWriter">Средство записи сообщений об ошибке.</param>
        protected internal KeyEqualityComparerBase(ComparisonMode mode, StringBuilder messageWriter)
            : base(mode, messageWriter)
        {
        }

        /// <inheritDoc />
        public override Boolean Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if ((x == null) || (y == null))
                return false;

            if (!ObjectNameComparer.Equals(x.ConstraintName, y.ConstraintName))
                return false;
            // The same list, or both null, needs no column check. Otherwise the counts must match
            // and every column of y must be in a set built from x, where a column matches on name
            // and OrdinalPosition. So x = [(A,1),(B,2)] equals y = [(B,2),(A,1)] but not y =
            // [(A,2),(B,1)].
            if (!ReferenceEquals(x.KeyColumns, y.KeyColumns))
            {
                if ((x.KeyColumns == null) || (y.KeyColumns == null))
                    return false;
                if (x.KeyColumns.Count != y.KeyColumns.Count)
                    return false;

                var hashSet = new HashSet<KeyColumn>(x.KeyColumns, new KeyColumnEqualityComparer(Mode, MessageWriter));
                foreach (var keyColumn in y.KeyColumns)
                {
                    if (!hashSet.Contains(keyColumn))
                        return false;
                }
            }

            return true;
        }

        /// <inheritDoc />
        public override Int32 GetHashCode(T obj)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            return ObjectNameComparer.GetHashCode(obj.ConstraintName ?? String.Empty);
        }
    }
}
