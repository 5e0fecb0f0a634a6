/*
 * Opens one CryptoAPI provider context per factory from the given provider type. Get passes that
 * same handle, with the stored algorithm id, to every hash provider it creates. Dispose releases
 * the handle and nulls the field, so a Get after Dispose passes null.
 */
using System;
using System.ComponentModel;
using Archive.BL.Ca.Databases.Models;
using Archive.Cryptography;
using Archive.Cryptography.Helpers;
using Archive.Cryptography.Models;
using Archive.DAL.DocumentStore.Adapter.ExternalInterfaces;

namespace Archive.BL.Ca.Crypto;

public class HashProviderFactory: IHashProviderFactory
{
    private SafeCryptProviderHandle hProv;
    
    public HashProviderFactory(uint algid, uint provType)
    {
        this.AlgId = algid;
        this.ProvType = provType;
        // Получем доступ к ключ-контейнеру провайдера
        if (!NativeMethods.CryptAcquireContext(out hProv, null, null, this.ProvType, NativeConstants.CRYPT_VERIFYCONTEXT | NativeConstants.CRYPT_SILENT))
        {
            // The parameterless Win32Exception constructor captures the last Win32 error, so it is
            // built right after the failed call, before another call can overwrite that error.
            var lastWin32Exp = new Win32Exception();
            throw new InvalidOperationException(string.Format(
                "Ошибка открытия контекста провайдера. Тип провайдера: {0}. Ошибка: [{1}]. Код: [0x{2:x8}]",
            
                this.ProvType,
                lastWin32Exp.Message,
                lastWin32Exp.NativeErrorCode));
        }
    }
    
    public IHashProvider Get()
    {
        return new DocumentStoreHashProvider(hProv, AlgId);
    }

    public uint AlgId { get; protected set; }
    public uint ProvType { get; protected set; }

    public void Dispose()
    {
        hProv?.Dispose();
        hProv = null;
    }
}
