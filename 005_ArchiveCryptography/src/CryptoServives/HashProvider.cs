/*
 * Wraps one CryptoAPI hash object. Data goes in through HashBlock or HashStream, and GetHashResult
 * or GetStringHashResult then read the digest. The provider context is either borrowed from the
 * caller or acquired by the constructor, and OwnProvider records which, so Dispose frees the
 * provider only when this instance opened it. Reading the value finishes the hash in CryptoAPI, so
 * all data must be added first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Transactions;
using Archive.Cryptography.Helpers;
using Archive.Cryptography.Models;

namespace Archive.Cryptography.CryptoServives;

public class HashProvider : IDisposable
{
    private readonly uint hashAlgId;
    private readonly uint provType;
    private readonly SafeCryptProviderHandle hProv;
    private readonly SafeCryptHashHandle hHash;
    /// <summary>
    /// True only after the provider-acquiring constructor succeeds; Dispose consults it before
    /// releasing the provider.
    /// </summary>
    private bool OwnProvider = false;

    /// <summary>
    /// The caller keeps ownership of hProv and must keep it open while this instance hashes.
    /// Dispose releases only the hash handle in this case.
    /// </summary>
    public HashProvider(SafeCryptProviderHandle hProv, uint hashAlgId)
    {
        this.hashAlgId = hashAlgId;
        // Создаём хэш
        if (!NativeMethods.CryptCreateHash(hProv, this.hashAlgId, IntPtr.Zero, 0, out hHash))
        {
            var lastWin32Exp = new Win32Exception();
            throw new InvalidOperationException(string.Format("Ошибка создания объекта хэша. Тип провайдера: {0}. Алгоритм: {1}. Ошибка: [{2}]. Код: [0x{3:x8}]",
                this.provType,
                this.hashAlgId,
                lastWin32Exp.Message,
                lastWin32Exp.NativeErrorCode));
        }
        OwnProvider = false;
    }
    
    /// <summary>
    /// CRYPT_VERIFYCONTEXT opens the provider without a persisted key container, which hashing does
    /// not need, and CRYPT_SILENT forbids any user prompt.
    /// </summary>
    public HashProvider(uint hashAlgId, uint provType)
    {
        this.provType = provType;
        this.hashAlgId = hashAlgId;
        // Получем доступ к ключ-контейнеру провайдера
        if (!NativeMethods.CryptAcquireContext(out hProv, null, null, provType,
                NativeConstants.CRYPT_VERIFYCONTEXT | NativeConstants.CRYPT_SILENT))
        {
            var lastWin32Exp = new Win32Exception();
            throw new InvalidOperationException(string.Format(
                "Ошибка открытия контекста провайдера. Тип провайдера: {0}. Ошибка: [{1}]. Код: [0x{2:x8}]",
            
                this.provType,
                lastWin32Exp.Message,
                lastWin32Exp.NativeErrorCode));
        }

        // Создаём хэш
        if (!NativeMethods.CryptCreateHash(hProv, this.hashAlgId, IntPtr.Zero, 0, out hHash))
        {
            var lastWin32Exp = new Win32Exception();
            var exceptionMsg = string.Format("Ошибка создания объекта хэша. Тип провайдера: {0}. Алгоритм: {1}. Ошибка: [{2}]. Код: [0x{3:x8}]",
                this.provType,
                this.hashAlgId,
                lastWin32Exp.Message,
                lastWin32Exp.NativeErrorCode);
            // The half-built object is never returned, so its Dispose would never run; the
            // provider acquired above is released here instead.
            hProv?.Dispose();
            throw new InvalidOperationException(exceptionMsg);
        }

        OwnProvider = true;
    }
    
    /// <summary>
    /// Хэширование блока данных
    /// </summary>
    /// <param name="block">Массив данных</param>
    /// <param name="count">Длина хэшируемых данных</param>
    public void HashBlock(byte[] block, int count)
    {
        // Empty input is rejected rather than hashed as zero bytes, and count may not exceed the
        // buffer length. Only the first count bytes are hashed, which lets HashStream pass a
        // partly filled buffer.
        if (block.Length == 0 || count == 0)
        {
            throw new InvalidOperationException("Не переданы данные для хэширования");
        }

        if (block.Length < count)
        {
            throw new InvalidOperationException("Некорректное смещение");
        }

        // Хэшируем данные
        if (!NativeMethods.CryptHashData(hHash, block, (uint) count, 0))
        {
            var lastWin32Exp = new Win32Exception();
            throw new InvalidOperationException(string.Format("Ошибка хэширования данных. Тип провайдера: {0}. Алгоритм: {1}. Размер данных {2}. Ошибка: [{3}]. Код: [0x{4:x8}]",
                provType,
                hashAlgId,
                count,
                lastWin32Exp.Message,
                lastWin32Exp.NativeErrorCode));
        }
    }

    public void HashStream(Stream stream, bool rewindAfter = false, int bufferSize = 1024)
    {
        if (stream == null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        if (!stream.CanRead)
        {
            throw new InvalidOperationException("Не удалось выполнить чтение из потока");
        }

        var tempBuffer = new byte[bufferSize];
        int bytesRead;
        // Reads from the current position until Read returns 0. For a 2500-byte stream and the
        // default 1024-byte buffer, with each Read filling what it can, this hashes blocks of
        // 1024, 1024 and 452 bytes. The zero return ends the loop, so HashBlock never gets a zero
        // count from here.
        while ((bytesRead = stream.Read(tempBuffer, 0, tempBuffer.Length)) != 0)
        {
            HashBlock(tempBuffer, bytesRead);
        }

        // Rewinding goes to offset 0 even if hashing started elsewhere, and it needs a seekable
        // stream.
        if (rewindAfter)
        {
            stream.Seek(0, SeekOrigin.Begin);
        }

    }
    
    /// <summary>
    /// Возвращает значение вычисленного хэша.
    /// </summary>
    public byte[] GetHashResult()
    {
        // Sample code from:
        // https://msdn.microsoft.com/en-us/library/windows/desktop/aa382401(v=vs.85).aspx
        uint paramLength = 0;
        // Определяем длину хэш
        if (!NativeMethods.CryptGetHashParam(hHash, (uint) NativeConstants.CryptHashParameter.HP_HASHVAL, null, ref paramLength, 0))
        {
            var lastWin32Exp = new Win32Exception();
            throw new InvalidOperationException(string.Format("Ошибка определения длины хэша. Тип провайдера: {0}. Алгоритм: {1}. Ошибка: [{2}]. Код: [0x{3:x8}]", 
                provType, 
                hashAlgId,
                lastWin32Exp.Message, 
                lastWin32Exp.NativeErrorCode));
        }

        // The first call, made with a null buffer, only reported the digest length in paramLength.
        // The buffer is sized from that length and the second call fills it; for SHA-256 the
        // length is 32 bytes.
        var rgbHash = new byte[paramLength];
        if (!NativeMethods.CryptGetHashParam(hHash, (uint) NativeConstants.CryptHashParameter.HP_HASHVAL, rgbHash, ref paramLength, 0))
        {
            var lastWin32Exp = new Win32Exception();
            throw new InvalidOperationException(string.Format("Ошибка получения значения хэша. Тип провайдера: {0}. Алгоритм: {1}. Размер хэша {2}. Ошибка: [{3}]. Код: [0x{4:x8}]",
                provType,
                hashAlgId,
                paramLength,
                lastWin32Exp.Message,
                lastWin32Exp.NativeErrorCode));
        }
        return rgbHash;
    }

    public string GetStringHashResult()
    {
        // BitConverter yields dash-separated uppercase hex pairs, so the bytes 0x1A and 0xB2
        // become "1A-B2" and then "1AB2". A 32-byte digest becomes 64 characters.
        return BitConverter.ToString(GetHashResult()).Replace("-","");
    }

    public void Dispose()
    {
        // The hash handle is always released; a borrowed provider is left to its owner.
        hHash?.Dispose();
        if (OwnProvider)
        {
            hProv?.Dispose();
        }
    }
}
