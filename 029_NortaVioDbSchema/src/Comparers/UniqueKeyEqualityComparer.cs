/*
 * Compares unique-key descriptions. It adds no logic of its own: all comparison comes from
 * KeyEqualityComparerBase, given the mode and an optional shared message writer.
 */
using System.Text;

namespace NortaVio.DbSchema.Comparers
{
    /// <summary>
    ///     Сравнение двух описаний схем уникальных ключей.
    /// </summary>
    public class UniqueKeyEqualityComparer : KeyEqualityComparerBase<UniqueKey>
    {
        public UniqueKeyEqualityComparer(ComparisonMode mode = ComparisonMode.None)
            : this(mode, null)
        {
        }

        internal UniqueKeyEqualityComparer(ComparisonMode mode, StringBuilder messageWriter)
            : base(mode, messageWriter)
        {
        }
    }
}
