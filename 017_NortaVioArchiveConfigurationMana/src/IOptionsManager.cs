namespace NortaVio.Archive.Configuration.Management;

/// <summary>
///     Менеджер настроек.
/// </summary>
/// <typeparam name="TOptions">
///     Тип настроек.
/// </typeparam>
public interface IOptionsManager<TOptions>
{
    /// <summary>
    ///     Возвращает текущие настройки.
    /// </summary>
    TOptions Get();
    
    /// <summary>
    ///     Возвращает текущие именованные настройки.
    /// </summary>
    /// <param name="name">
    ///     Имя настроек.
    /// </param>
    TOptions Get(string name);

    /// <summary>
    ///     Регистрация колбэка на изменение настроек.
    /// </summary>
    /// <param name="callback">
    ///     Колбэк.
    /// </param>
    void RegisterCallback(Action<TOptions> callback);
}
