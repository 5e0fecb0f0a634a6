using System;

namespace Archive.Common.Utilities.License;

/// <summary>
/// Предостовляет доступ к дате установки продукта
/// </summary>
public interface IInstallDateProvider
{
    /// <summary>
    /// Возвращает дату установки продукта
    /// </summary>
    DateTime GetInstallDate();
}
