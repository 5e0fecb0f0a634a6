using System;

namespace NortaVio.DbSchema.Comparers
{
    /// <summary>
    /// Опции сравнения двух схем.
    /// </summary>
    [Flags]
    public enum ComparisonMode
    {
        /// <summary>
        /// Индикатор отсутствия режимов сравнения.
        /// </summary>
        None = 0,

        /// <summary>
        /// Игнорировать регистр при сравнении имен объектов.
        /// </summary>
        ObjectNameCaseInsensitive = 1,

        /// <summary>
        /// Игнорировать схемы имен объектов.
        /// </summary>
        IgnoreSchemaName = 2,

        /// <summary>
        /// Игнорировать значения по умолчанию.
        /// </summary>
        IgnoreColumnDefaultValues = 4,

        /// <summary>
        /// Мягкий режим сравнения.
        /// </summary>
        Soft = ObjectNameCaseInsensitive | IgnoreSchemaName | IgnoreColumnDefaultValues
    }
}
