namespace NortaVio.DbSchema
{
    /// <summary>Представляет первичный ключ таблицы.</summary>
    public sealed class PrimaryKey : KeyBase
    {
    }
}
