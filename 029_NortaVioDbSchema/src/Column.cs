using System;

namespace NortaVio.DbSchema
{
    /// <summary>Представляет колонку таблицы.</summary>
    public sealed class Column
    {
        /// <summary>Имя колонки.</summary>
        public String ColumnName { get; set; }

        /// <summary>Значение по умолчанию.</summary>
        public String ColumnDefault { get; set; }

        /// <summary>Значение, определяющее наличие <see cref="DBNull.Value">DBNull.Value</see>.</summary>
        public String IsNullable { get; set; }

        /// <summary>Тип данных.</summary>
        public String DataType { get; set; }

        /// <summary>Максимальная длина символов.</summary>
        public Int32? CharacterMaximumLength { get; set; }

        /// <summary>Числовой тип.</summary>
        public Int32? NumericPrecision { get; set; }

        /// <summary>Числовая шкала.</summary>
        public Int32? NumericScale { get; set; }

        /// <summary>Точность даты и времени.</summary>
        public Int32? DatetimePrecision { get; set; }
    }
}
