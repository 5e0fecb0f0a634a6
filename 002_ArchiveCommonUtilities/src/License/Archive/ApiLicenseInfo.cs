/*
 * Holds the license data for serials whose first two characters are "AM". It gives the generic
 * base class its prefix table, its two secret integers and its description text. The base class
 * does all the parsing and checksum work.
 */
using System.Collections.Generic;

namespace Archive.Common.Utilities.License.Archive
{
    public class ApiLicenseInfo : LicenseInfoBase<ApiLicenseInfo>
    {
        /// <summary>
        /// The base copies the first integer to the start and the second to the end of the bytes it
        /// hashes, so any change alters the expected checksum for every serial of this kind.
        /// </summary>
        private static readonly int[] s_secretNumbers =
        {
            0x0000, 0x0000
        };

        /// <summary>
        /// ParseAndVerifyLicense reads only the keys, rejecting any serial whose first two
        /// characters are not a key here.
        /// </summary>
        private static readonly Dictionary<string, ProductType> s_productCodeToProductType = new Dictionary<string, ProductType>()
        {
            {LicensePrefix, ProductType.Api},
        };
        /// <summary>
        /// A const, so the static initializer above can use it whatever the declaration order.
        /// </summary>
        public const string LicensePrefix = "AM";

        /// <summary>
        /// A MaxCoresNumber of 0 gives the unlimited-cores wording, and any other value is printed
        /// as the limit. An Additional server adds one extra word before the server noun.
        /// </summary>
        protected override string Description => $"Лицензия на право использования дополнительной компоненты \"Модуль управления " +
                                                 $"обработкой документов с электронной подписью\" из состава ПК \"КриптоПро Архив\" " +
                                                 $"версии {VersionInfo} на одном" +
                                                 $"{(ServerType == ServerType.Additional ? " дополнительном " : " ")}" +
                                                 $"сервере {(MaxCoresNumber == 0
                                                         ? "с неограниченным количеством"
                                                         : "до " + MaxCoresNumber)} " +
                                                     $"процессорных (логических) ядер";
        protected override Dictionary<string, ProductType> ProductCodeToProductType => s_productCodeToProductType;
        protected override int[] SecretNumbers => s_secretNumbers;

        /// <summary>
        /// Private, so instances come only from the base factories, whose Activator call allows
        /// non-public constructors.
        /// </summary>
        private ApiLicenseInfo()
        { }
    }
}
