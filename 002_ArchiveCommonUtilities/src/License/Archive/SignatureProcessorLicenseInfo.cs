/*
 * Supplies the signature-processor license details to the generic license base: a fixed key
 * prefix, a pair of numbers, a prefix-to-product map and a license description. The description is
 * built from the version, server type and core limit that the base holds: a core limit of 0 reads
 * as unlimited cores, and 8 reads as "до 8".
 */
using System.Collections.Generic;

namespace Archive.Common.Utilities.License.Archive;

public class SignatureProcessorLicenseInfo : LicenseInfoBase<SignatureProcessorLicenseInfo>
{
    /// <summary>
    /// Key code prefix. It is also the only key in the product map, so it resolves to
    /// SignatureProcessor.
    /// </summary>
    public const string LicensePrefix = "AT";

    /// <summary>
    /// Список чисел, используемых в ключе ли
    /// </summary>
    private static readonly int[] s_secretNumbers = new int[] { 2133, 2181 };

    private static readonly Dictionary<string, ProductType> s_productCodeToProductType = new()
                                                                                         {
                                                                                             { LicensePrefix, ProductType.SignatureProcessor }
                                                                                         };

    /// <summary>
    /// Private, so other code cannot create instances with new.
    /// </summary>
    private SignatureProcessorLicenseInfo()
    {
    }

    /// <inheritdoc/>
    protected override string Description =>
        $"Лицензия на право использования дополнительной компоненты \"Модуль обеспечения " +
        $"доказательствами действительности электронной подписи\" из состава ПК \"ValdeTra Архив\" " +
        $"версии {VersionInfo} на одном" +
        $"{(ServerType == ServerType.Additional ? " дополнительном " : " ")}" +
        $"сервере {(MaxCoresNumber == 0 ? "с неограниченным количеством" : "до " + MaxCoresNumber)} " +
        $"процессорных (логических) ядер";

    /// <inheritdoc/>
    protected override int[] SecretNumbers => s_secretNumbers;

    /// <inheritdoc/>
    protected override Dictionary<string, ProductType> ProductCodeToProductType => s_productCodeToProductType;
}
