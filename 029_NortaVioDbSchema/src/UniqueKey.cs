namespace NortaVio.DbSchema
{
    /// <summary>Представляет уникальный ключ таблицы.</summary>
    public sealed class UniqueKey : KeyBase
    {
    }
}
