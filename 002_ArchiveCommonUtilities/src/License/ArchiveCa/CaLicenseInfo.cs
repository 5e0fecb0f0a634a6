/*
 * Holds the license data for serials prefixed "AC". It supplies the base parser with its prefix
 * table, the secret integers mixed into the checksum input and a description. Its trial setup sets
 * the product type after the base has filled the dates and state.
 */
using System;
using System.Collections.Generic;

namespace Archive.Common.Utilities.License.ArchiveCa
{
    public class CaLicenseInfo : LicenseInfoBase<CaLicenseInfo>
    {
        /// <summary>
        /// The base copies the first integer to the start and the second to the end of the hashed
        /// bytes, so any change alters every expected checksum for this prefix.
        /// </summary>
        private static readonly int[] s_secretNumbers =
        {
            0x0000, 0x0000
        };

        /// <summary>
        /// Only the keys are read, by the prefix check that rejects serials not starting with "AC".
        /// </summary>
        private static readonly Dictionary<string, ProductType> s_productCodeToProductType = new Dictionary<string, ProductType>()
        {
            {LicensePrefix, ProductType.Ca},
        };

        public const string LicensePrefix = "AC";
        
        /// <summary>
        /// A MaxCoresNumber of 0 yields the unlimited wording, otherwise the number is printed as
        /// the limit. An Additional server adds an extra word.
        /// </summary>
        protected override string Description => $"Лицензия на право использования дополнительной компоненты \"Модуль Архив УЦ\" из " +
                                                 $"состава ПК \"КриптоПро Архив\" версии {VersionInfo} на одном" + 
                                                 $"{(ServerType == ServerType.Additional ? " дополнительном " : " ")}" + 
                                                 $"сервере {(MaxCoresNumber == 0
                                                     ? "с неограниченным количеством"
                                                     : "до " + MaxCoresNumber)} " +
                                                 $"процессорных (логических) ядер";

        protected override Dictionary<string, ProductType> ProductCodeToProductType => s_productCodeToProductType;
        protected override int[] SecretNumbers => s_secretNumbers;

        /// <summary>
        /// Private, so instances come only from the base factories.
        /// </summary>
        private CaLicenseInfo()
        { }

        /// <summary>
        /// The base call sets the serial, the version 1.0, the expiry and the state; ProductType is
        /// then set to Ca.
        /// </summary>
        protected override void InitializeTrialLicense(DateTime installDate)
        {
            base.InitializeTrialLicense(installDate);
            ProductType = ProductType.Ca;
        }
    }
}
