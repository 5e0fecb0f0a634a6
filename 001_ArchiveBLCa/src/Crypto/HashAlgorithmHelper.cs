/*
 * Maps the HashAlgorithmType values to CryptoAPI parameters and to display labels.
 * GetCryptoApiParams yields an (algorithm id, provider type) pair of the kind HashProviderFactory
 * and the provider-acquiring HashProvider constructor take. GetHashName gives a readable name.
 * NoHash has a name but no CryptoAPI pair.
 */
using System;
using Archive.Cryptography;
using Archive.Cryptography.Models;
using Microsoft.Extensions.Logging;

namespace Archive.BL.Ca.Crypto;

public enum HashAlgorithmType
{
    Gost3410_2012_256,
    Sha256,
    NoHash = -1
}

public static class HashAlgorithmHelper
{
    /// <summary>
    /// Item1 is the hash algorithm id and Item2 the provider type. NoHash, or any other value cast
    /// into the enum, falls to default and throws ArgumentException.
    /// </summary>
    public static (uint, uint) GetCryptoApiParams(HashAlgorithmType algorithm)
    {
        switch (algorithm)
        {
            case HashAlgorithmType.Gost3410_2012_256:
                const uint hashOid = NativeConstants.CALG_GR3411_2012_256;
                const uint provType = NativeConstants.PROV_GOST_2012_256;
                return (hashOid, provType);
            case HashAlgorithmType.Sha256:
                const uint shaOid = NativeConstants.CALG_SHA_256;
                const uint shaProv = NativeConstants.PROV_RSA_AES_Enhanced;
                return (shaOid, shaProv);
            default:
                throw new ArgumentException($"Неподдерживаемый тип хэш алгоритма [{algorithm}]", nameof(algorithm));
        }
    }

    public static string GetHashName(HashAlgorithmType algorithm)
    {
        switch (algorithm)
        {
            case HashAlgorithmType.Gost3410_2012_256:
                return "GR 34.11-2012 256";
            case HashAlgorithmType.Sha256:
                return "SHA-256";
            case HashAlgorithmType.NoHash:
                return "none";
            default:
                throw new ArgumentException($"Неподдерживаемый тип хэш алгоритма [{algorithm}]", nameof(algorithm));
        }
    }
}
