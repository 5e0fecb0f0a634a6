using System;
using System.Collections.Generic;

namespace NortaVio.DbSchema
{
    /// <summary>Представляет описание ключа таблицы.</summary>
    public abstract class KeyBase
    {
        /// <summary>Инициализирует экземпляр класса <see cref="KeyBase" />.</summary>
        protected KeyBase()
        {
            // The list is created here and has no setter, so KeyColumns is never null on a freshly
            // built key, and the fetcher can call AddRange without checks.
            KeyColumns = new List<KeyColumn>();
        }

        /// <summary>Имя ограничения.</summary>
        public String ConstraintName { get; set; }

        /// <summary>Перечень ключевых колонок таблицы.</summary>
        public List<KeyColumn> KeyColumns { get; }
    }
}
