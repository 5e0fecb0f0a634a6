using System.Text;

namespace NortaVio.DbSchema.Comparers
{
    /// <summary>Средство сравнения первичных ключей таблицы на эквивалентность.</summary>
    public class PrimaryKeyEqualityComparer : KeyEqualityComparerBase<PrimaryKey>
    {
        /// <summary>Инициализирует экземпляр класса <see cref="PrimaryKeyEqualityComparer" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        public PrimaryKeyEqualityComparer(ComparisonMode mode = ComparisonMode.None)
            : this(mode, messageWriter: null)
        {
        }

        /// <summary>Инициализирует экземпляр класса <see cref="PrimaryKeyEqualityComparer" />.</summary>
        /// <param name="mode">Параметры сравнения.</param>
        /// <param name="messageWriter">Средство записи сообщений об ошибке.</param>
        internal PrimaryKeyEqualityComparer(ComparisonMode mode, StringBuilder messageWriter)
            : base(mode, messageWriter)
        {
        }
    }
}
