namespace NortaVio.Archive.Configuration.Management;

/// <summary>
///     Менеджер помеченных настроек: отдельный экземпляр для каждой метки.
/// </summary>
/// <typeparam name="TOptions">
///     Тип настроек.
/// </typeparam>
/// <typeparam name="TMark">
///     Метка.
/// </typeparam>
public interface IOptionsManagerMarked<TOptions, TMark> : IOptionsManager<TOptions>
{
}
