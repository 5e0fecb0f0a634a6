/*
 * Product kinds numbered from 1, so default(ProductType) matches no member.
 */
namespace Archive.Common.Utilities.License;

public enum ProductType
{
    General = 1,
    Api = 2,

    // не парсится из ключа
    SignatureProcessor = 3,

    // не парсится из ключа
    Ca = 4
}
