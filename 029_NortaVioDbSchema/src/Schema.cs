using System;
using System.Collections.Generic;

namespace NortaVio.DbSchema
{
    /// <summary>Представляет схему.</summary>
    public sealed class Schema
    {
        /// <summary>Инициализирует экземпляр класса <see cref="Schema" />.</summary>
        public Schema()
        {
            // Tables is created once and cannot be replaced, so loading code appends to it instead
            // of assigning it.
            Tables = new List<Table>();
        }

        /// <summary>Имя схемы.</summary>
        public String SchemaName { get; set; }

        /// <summary>Таблицы схемы.</summary>
        public List<Table> Tables { get; }
    }
}
