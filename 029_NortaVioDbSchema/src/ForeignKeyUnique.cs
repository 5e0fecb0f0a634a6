using System;

namespace NortaVio.DbSchema
{
    /// <summary>Представляет связь внешнего ключа с уникальным.</summary>
    public sealed class ForeignKeyUnique
    {
        /// <summary>Схема таблицы, для которой определен уникальный ключ.</summary>
        public String TableSchema { get; set; }

        /// <summary>Имя таблицы, для которой определен уникальный ключ.</summary>
        public String TableName { get; set; }

        /// <summary>Имя уникального ключа, на который ссылается внешний ключ.</summary>
        public String UniqueConstraintName { get; set; }

        /// <summary>Правило обновления.</summary>
        public String UpdateRule { get; set; }

        /// <summary>Правило удаления.</summary>
        public String DeleteRule { get; set; }
    }
}
