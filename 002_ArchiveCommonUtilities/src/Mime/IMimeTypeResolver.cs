namespace Archive.Common.Utilities.Mime;

/// <summary>
/// Представляет функциональность получения mime-type по заголовку файла
/// </summary>
public interface IMimeTypeResolver
{
    /// <summary>
    /// Возвращает распознанный mime-type по заголовку файла. Если mime-type
    /// не распознан - возвращает null. Сигнатура вызова виртуальная, т.е. 
    /// любая библитека или сервис могут переопределять функциональность
    /// </summary>
    /// <param name="header">Заголовок</param>
    string? GetMimeTypeOrDefault(byte[] header);
}
