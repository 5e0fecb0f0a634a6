using System;

namespace NortaVio.DbSchema
{
    /// <summary>Представляет колонку ключа таблицы.</summary>
    public sealed class KeyColumn
    {
        /// <summary>Имя колонки.</summary>
        public String ColumnName { get; set; }

        /// <summary>Позиция колонки в ключе.</summary>
        public Int32 OrdinalPosition { get; set; }
    }
}
