using System;
using System.Collections.Generic;
using System.Text;

namespace NortaVio.DbSchema.Comparers
{
    /// <summary>Представляет структуру, предназначенную для содержания необходимой информации для сравнения объектов схем.</summary>
    /// <typeparam name="T">Тип проверяемого объекта схемы.</typeparam>
    public abstract class EqualityComparerBase<T> : IEqualityComparer<T>
    {
        /// <inheritDoc/>
        public abstract Boolean Equals(T x, T y);

        /// <inheritDoc/>
        public abstract Int32 GetHashCode(T obj);

        /// <summary>Инициализирует экземпляр класса <see cref="EqualityComparerBase{T}" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        /// <param name="messageWriter">Средство записи сообщений об ошибке.</param>
        protected EqualityComparerBase(ComparisonMode mode, StringBuilder messageWriter)
        {
            Mode = mode;
            // Nested comparers receive the parent's builder, so all messages from one comparison
            // collect in a single text.
            MessageWriter = messageWriter ?? new StringBuilder();
            // Every name comparison in derived comparers follows this single choice between
            // ordinal and ordinal ignore-case comparison.
            ObjectNameComparer = Mode.HasFlag(ComparisonMode.ObjectNameCaseInsensitive)
                ? StringComparer.OrdinalIgnoreCase
                : StringComparer.Ordinal;
        }

        /// <summary>Параметры сравнения.</summary>
        public ComparisonMode Mode { get; }

        /// <summary>Сообщение об ошибке.</summary>
        public String Message
        {
            get
            {
                // Messages pile up across calls; one comparer instance reused for several
                // comparisons reports all of them together.
                return MessageWriter.ToString();
            }
        }

        /// <summary>Средство записи сообщений об ошибке.</summary>
        protected StringBuilder MessageWriter { get; }

        /// <summary>Средство сравнения имен объектов схемы.</summary>
        protected StringComparer ObjectNameComparer { get; }

        /// <summary>Получает имена объектов схемы, имеющиеся в первом наборе, но отсутствующие во втором.</summary>
        /// <param name="primary">Первичный набор имен.</param>
        /// <param name="secondary">Вторичный набор имен.</param>
        /// <returns>Имена объектов схемы, имеющиеся в первом наборе, но отсутствующие во втором.</returns>
        protected IEnumerable<String> DiffNamedObects(IEnumerable<String> primary, IEnumerable<String> secondary)
        {
            // The set is built with the name comparer, so duplicates collapse and case follows the
            // mode. For example, {A, B} minus {a} gives {B} when case is ignored, and {A, B} when
            // it is not.
            var hashSet = new HashSet<String>(primary, ObjectNameComparer);
            hashSet.ExceptWith(secondary);
            return hashSet;
        }
    }
}
