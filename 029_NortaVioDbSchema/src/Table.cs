using System;
using System.Collections.Generic;

namespace NortaVio.DbSchema
{
    /// <summary>Представляет описание таблицы.</summary>
    public sealed class Table
    {
        /// <summary>Инициализирует экземпляр класса <see cref="Table" />.</summary>
        public Table()
        {
            // All three lists exist from construction, so the fetcher can add to them directly.
            // PrimaryKey alone stays null until it is set.
            Columns = new List<Column>();
            UniqueKeys = new List<UniqueKey>();
            ForeignKeys = new List<ForeignKey>();
        }

        /// <summary>Имя таблицы.</summary>
        public String TableName { get; set; }

        /// <summary>Описания колонок.</summary>
        public List<Column> Columns { get; }

        /// <summary>Первичный ключ.</summary>
        public PrimaryKey PrimaryKey { get; set; }

        /// <summary>Уникальные ключи.</summary>
        public List<UniqueKey> UniqueKeys { get; }

        /// <summary>Внешние ключи.</summary>
        public List<ForeignKey> ForeignKeys { get; }
    }
}
