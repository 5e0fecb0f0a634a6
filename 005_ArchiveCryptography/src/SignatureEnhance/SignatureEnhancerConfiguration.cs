/*
 * Validates the enhancement options and turns them into the values the enhancer passes to native
 * calls: an absolute TSP URI, the OCSP-authorized-policy switch and a native CAdES type constant.
 * From parses the option's short CAdES name into the enum, and CadesTypeToUint maps that enum to
 * its constant.
 */
using Archive.Configuration.Options;
using Archive.Cryptography.Helpers;
using Archive.Cryptography.Models;
using Archive.Enums;
using System;
using static Archive.Enums.DocumentEnums;

namespace Archive.Cryptography.SignatureEnhance
{
    public class SignatureEnhancerConfiguration
    {
        public required bool CadesUseOcspAuthorizedPolicy { get; set; }

        public required Uri DefaultTspAddress { get; set; }

        public required uint CadesTypeUint { get; set; }

        /// <summary>
        /// Any enum value other than the four mapped ones throws.
        /// </summary>
        private static uint CadesTypeToUint(CadesType cadesType) => cadesType switch
        {
            CadesType.EnhancedWithoutTS => NativeConstants.CADES_BES,
            CadesType.Signature => NativeConstants.CADES_X_LONG_TYPE_1,
            CadesType.SignatureWithTimestamp => NativeConstants.CADES_T,
            CadesType.ArchivalSignatureWithTimestamp => NativeConstants.CADES_A,
            _ => throw new InvalidOperationException($"Не удалось преобразовать тип CAdES {cadesType}.")
        };

        public static SignatureEnhancerConfiguration From(SignatureEnhancementOptions options)
        { 
            // Blank or whitespace addresses throw before parsing, and a relative address fails
            // TryCreate with UriKind.Absolute and throws ArgumentException.
            if (string.IsNullOrWhiteSpace(options.TSPAddress)) throw new ArgumentNullException(nameof(options), "TSP address cannot be null or empty.");
            if (!Uri.TryCreate(options.TSPAddress, UriKind.Absolute, out var tspAddress)) throw new ArgumentException("Invalid TSP service address.", nameof(options));
            // The option holds the short names SignatureEnhancementOptions validates ("bes", "xlt1", "t", "a").
            var cadesType = options.CadesType?.Trim().ToLower() switch
            {
                "bes" => CadesType.EnhancedWithoutTS,
                "xlt1" => CadesType.Signature,
                "t" => CadesType.SignatureWithTimestamp,
                "a" => CadesType.ArchivalSignatureWithTimestamp,
                _ => throw new ArgumentException("Invalid requested CAdES type.", nameof(options))
            };
            
            // Reached only when the name matched one of the four arms. Trimming and lowercasing
            // make " XLT1 " match, while a null or unknown name throws ArgumentException.
            return new SignatureEnhancerConfiguration
            {
                DefaultTspAddress = tspAddress,
                CadesUseOcspAuthorizedPolicy = options.CadesUseOcspAuthorizedPolicy,
                CadesTypeUint = CadesTypeToUint(cadesType)
            };
        }
    }
}
