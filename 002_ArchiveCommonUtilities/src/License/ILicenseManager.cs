/*
 * Declares the checks that a license manager offers for one license info type: whether a license
 * is valid, entered or trial, plus its extra info and text.
 */
namespace Archive.Common.Utilities.License;

/// <summary>
/// The constraint ties T to LicenseInfoBase of itself, so each manager is typed to one license info
/// class, such as SignatureProcessorLicenseInfo.
/// </summary>
public interface ILicenseManager<T> where T : LicenseInfoBase<T>
{
    /// <summary>
    /// Проверяет валидность лицензии для продукта
    /// </summary>
    /// <returns>true, если лицензия валидна, иначе false</returns>
    bool CheckLicense();

    /// <summary>
    /// Проверяет, что лицензия хотя бы введена
    /// </summary>
    /// <returns>true, если лицензия введена, иначе false</returns>
    bool IsEntered();

    /// <summary>
    /// Проверяет, что лицензия - ознакомительная
    /// </summary>
    /// <returns>true, если лицензия ознакомительная, иначе false</returns>
    bool IsTrial();

    /// <summary>
    /// Получить дополнительную информацию о лицензии.
    /// </summary>
    /// <returns>Строка с информацией о лицензии.</returns>
    string GetLicenseAdditionalInfo();

    /// <summary>
    /// Получить текст лицензии.
    /// </summary>
    /// <returns>Строка с текстом лицензии.</returns>
    string GetLicenseText();
}
