/*
 * Describes how many signers a signature has and, for each signer index, an optional list of
 * OCSP/TSP address pairs to try in order. The enhancer reads AdditionalServices[i] for every i
 * below NumberOfSigners, so the array must be at least that long.
 */
using NortaVio.Archive.Base;
using System;

namespace Archive.Cryptography.SignatureEnhance
{
    public class EnhancementParameters
    {
        public required int NumberOfSigners { get; init; }

        public required Option<AdditionalServices[]>[] AdditionalServices { get; init; }

        public static EnhancementParameters Empty => new EnhancementParameters
        {
            AdditionalServices = [Option.None<AdditionalServices[]>()],
            NumberOfSigners = 1
        };

        /// <summary>
        /// Builds N entries all set to None, so each signer gets only the configured default TSP; a
        /// negative count makes the array allocation throw.
        /// </summary>
        public static EnhancementParameters EmptyN(int numberOfSigners)
        {
            var additionalServices = new Option<AdditionalServices[]>[numberOfSigners];
            Array.Fill(additionalServices, Option.None<AdditionalServices[]>());
            return new EnhancementParameters
            {
                AdditionalServices = additionalServices,
                NumberOfSigners = numberOfSigners
            };
        }
    }
}
