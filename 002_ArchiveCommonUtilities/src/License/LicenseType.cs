/*
 * Values are implicit, so Starter is 0 and Subscription is 5.
 */
namespace Archive.Common.Utilities.License;

public enum LicenseType
{
    // НЕ ПАРСИТСЯ ИЗ КЛЮЧА
    Starter,

    #region Парсится из ключа

    Unlimited,
    AdditionalServer,
    Enlargment,
    Limited,
    Subscription

    #endregion
}
