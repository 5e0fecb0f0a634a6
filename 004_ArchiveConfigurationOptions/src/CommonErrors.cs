using NortaVio.Archive.Base;

namespace Archive.Configuration.Options;

/// <summary>
/// Builds the text of errors for application parameter values that are never acceptable, either as
/// a plain string or wrapped in an error result.
/// </summary>
public static class CommonErrors
{
    /// <summary>
    /// Общая ошибка при предоставлении в качестве параметра приложения значения,
    /// недопустимого в принципе.
    /// </summary>
    /// <typeparam name="T">Тип значения.</typeparam>
    /// <param name="parameterName">Название параметра.</param>
    /// <param name="value">Значение параметра.</param>
    /// <param name="details">Детали возникшей ошибки.</param>
    /// <returns>
    /// Строка с содержанием общей ошибки.
    /// </returns>
    public static string InvalidParameterValue<T>(string parameterName, T value, string? details = null)
    {
        // The value is quoted so empty or padded values stay visible; for example, parameter
        // "Port" with value "abc" and no details gives: Invalid value for parameter Port: "abc".
        return $@"Invalid value for parameter {parameterName}: ""{value}"".{(details is null ? "" : " Details: " + details + ".")}";
    }

    /// <summary>
    /// Результат ошибки при предоставлении в качестве параметра приложения значения,
    /// недопустимого в принципе.
    /// </summary>
    /// <typeparam name="T">Тип значения.</typeparam>
    /// <param name="parameterName">Название параметра.</param>
    /// <param name="value">Значение параметра.</param>
    /// <param name="details">Детали возникшей ошибки.</param>
    /// <returns>
    /// Результат ошибки.
    /// </returns>
    public static Result<Unit, string> InvalidParameterValueResult<T>(string parameterName, T value,
        string? details = null)
    {
        // Wraps the same message as the error side of the result, so both methods always report
        // identical text.
        return Result.Err<Unit, string>(InvalidParameterValue(parameterName, value, details));
    }
}
