namespace NortaVio.DbSchema
{
    /// <summary>Представляет внешний ключ таблицы.</summary>
    public sealed class ForeignKey : KeyBase
    {
        /// <summary>Связь с уникальным ключом.</summary>
        public ForeignKeyUnique Unique { get; set; }
    }
}
