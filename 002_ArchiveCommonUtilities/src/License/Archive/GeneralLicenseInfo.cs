/*
 * Holds the license data for serials prefixed "AR" and supplies the prefix table, secret integers
 * and description to the base parser. Unlike the base, its trial setup also sets the product type.
 */
using System;
using System.Collections.Generic;

namespace Archive.Common.Utilities.License.Archive
{
    public class GeneralLicenseInfo : LicenseInfoBase<GeneralLicenseInfo>
    {
        /// <summary>
        /// Copied into the head and tail of the checksum input, so changing either alters every
        /// expected checksum for this prefix.
        /// </summary>
        private static readonly int[] s_secretNumbers =
        {
            0x0000, 0x0000
        };

        private static readonly Dictionary<string, ProductType> s_productCodeToProductType = new Dictionary<string, ProductType>()
        {
            {LicensePrefix, ProductType.General},
        };
        /// <summary>
        /// A const, so the static dictionary above can use it whatever the declaration order.
        /// </summary>
        public const string LicensePrefix = "AR";

        /// <summary>
        /// MaxCoresNumber 0 prints the unlimited wording, and any other value is printed as the
        /// limit. ServerType Additional inserts an extra word before the server noun.
        /// </summary>
        protected override string Description => $"Лицензия на право использования ПК \"КриптоПро Архив\" версии {VersionInfo} на одном" + 
                                                 $"{(ServerType == ServerType.Additional ? " дополнительном " : " ")}сервере " +
                                                 $"{(MaxCoresNumber == 0
                                                     ? "с неограниченным количеством"
                                                     : "до " + MaxCoresNumber)} " +
                                                     $"процессорных (логических) ядер";
        protected override Dictionary<string, ProductType> ProductCodeToProductType => s_productCodeToProductType;
        protected override int[] SecretNumbers => s_secretNumbers;
        /// <summary>
        /// Only reachable through the base factories, whose Activator call allows non-public
        /// constructors.
        /// </summary>
        private GeneralLicenseInfo()
        { }

        /// <summary>
        /// Runs the base trial setup first, which fills the serial, version, expiry and state, and
        /// then sets ProductType to General.
        /// </summary>
        protected override void InitializeTrialLicense(DateTime installDate)
        {
            base.InitializeTrialLicense(installDate);
            ProductType = ProductType.General;
        }
    }
}
