namespace Archive.Common.Utilities.Json;

/// <summary>
/// Предоставляет возможность присваивания новых значений в поля json,
/// а также добавления новых полей
/// </summary>
public interface IJsonEditor
{
    /// <summary>
    /// Присвоить новое значение value полю key. Если такое поле отсутствует - оно будет создано
    /// </summary>
    /// <typeparam name="T">Тип значения</typeparam>
    /// <param name="key">Ключ</param>
    /// <param name="value">Новое значение</param>
    void EnsureExists<T>(string key, T? value = default);

    /// <summary>
    /// Присвоить новое значение value полю key. В случае, если поля с таким ключом не существует, успешно обработанный
    /// запрос в любом случае даст положительный результат (ошибки исключения не произойдет), однако изменений в поля
    /// json не будет внесено
    /// </summary>
    /// <typeparam name="T">Тип значения</typeparam>
    /// <param name="key">Ключ</param>
    /// <param name="value">Новое значение</param>
    void Set<T>(string key, T value);

    /// <summary>
    /// Получить отредактированную json-строку
    /// </summary>
    /// <returns>Отредактированная json-строка</returns>
    string Get();

    /// <summary>
    /// Получить значение поля key в json. Если такого поля нет или его значение null,
    /// будет возвращено значение, определенное пользователем при вызове ассоциированного метода
    /// </summary>
    /// <typeparam name="T">Тип значения</typeparam>
    /// <param name="key">Ключ</param>
    /// <returns>Значение указанного поля в случае, если поле существует, в противном случае - значение,
    /// определенное пользователем при вызове ассоциированного метода, если таковое не определено -
    /// значение по умолчанию указанного типа </returns>
    T? GetOrDefault<T>(string key);
}
