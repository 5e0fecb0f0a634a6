/*
 * Builds the native per-signer encoding structure for a signed message from the signing
 * certificate's info, a cryptographic provider handle, the hash algorithm OID and any
 * authenticated attributes. MarshalStructure picks the provider in one of three ways: a
 * verify-only context in no-signature mode, the certificate's private key when no usable handle
 * was supplied, or the supplied handle with the stored key specification. Each string and
 * attribute array it allocates is kept in a field and freed by Dispose, so the returned structure
 * must not outlive this object. Dispose releases the provider handle only when freeCsp records
 * that this object acquired it with release ownership.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Archive.Cryptography.Helpers;
using static Archive.Cryptography.Helpers.NativeMethods;

namespace Archive.Cryptography.Models;

/// <summary>
/// Обертка позволяет автоматизировать процесс создания маршалированных структур в целях вызова неуправляемого кода
/// </summary>
public class CMsgSignerEncodeInfoWrapper : QSMarshalDisposer<CMSG_SIGNER_ENCODE_INFO>
{
    /// <summary>
    /// Размер структуры в памяти (размер заголовка в байтах)
    /// </summary>
    public readonly int cbSize = Marshal.SizeOf(typeof(CMSG_SIGNER_ENCODE_INFO));
    public string hashAlgorithmOid;
    private nint _bufrgAuthAttr = IntPtr.Zero;
    private nint _hashAlgorithmOidPtr = IntPtr.Zero;
    private nint _hashEncryptionAlgorithmOidPtr = IntPtr.Zero;
    private SafeCryptProviderHandle hProviderHandle = SafeCryptProviderHandle.InvalidHandle;
    /// <summary>
    /// Marshaled in list order into one contiguous CRYPT_ATTRIBUTE array; Dispose also disposes
    /// each wrapper.
    /// </summary>
    public List<CryptAttributeWrapper> rgAuthAttr = new ();
    private readonly bool noSignature;
    private string providerName;
    private uint providerType;
    private uint keySpecification;
    private bool freeCsp;
    private X509Certificate2 signingCert;

    public X509Certificate2 SigningCertificate
    {
        get { return signingCert; }
        set
        {
            ArgumentNullException.ThrowIfNull(value, nameof(SigningCertificate));
            // A new certificate object is built from the handle, so disposing this wrapper
            // releases its own instance and leaves the caller's certificate usable.
            signingCert = new X509Certificate2(value.Handle);
        }
    }

    public string ProviderName
    {
        get { return this.providerName; }
        set { this.providerName = value; }
    }

    public uint ProviderType
    {
        get { return this.providerType; }
        set { this.providerType = value; }
    }

    public CMsgSignerEncodeInfoWrapper()
    {}

    /// <summary>
    /// Passes a null provider, so MarshalStructure later acquires one itself.
    /// </summary>
    public CMsgSignerEncodeInfoWrapper(bool noSignature = false)
        : this(null, 0, noSignature)
    {}

    public CMsgSignerEncodeInfoWrapper(SafeCryptProviderHandle hProv, uint keySpecification, bool noSignature = false)
    {
        this.hProviderHandle = hProv;
        this.keySpecification = keySpecification;
        this.noSignature = noSignature;
    }

    /// <summary>
    /// Метод имплементирует маршалинг структуры
    /// </summary>
    /// <returns></returns>
    public override CMSG_SIGNER_ENCODE_INFO MarshalStructure()
    {
        // The hash OID is required in every mode and is checked before any native resource is
        // taken.
        if (string.IsNullOrEmpty(hashAlgorithmOid))
        {
            throw new ArgumentNullException("hashAlgorithmOid");
        }
        var retVal = new CMSG_SIGNER_ENCODE_INFO { cbSize = cbSize };
        var certContext = Marshal.PtrToStructure<CERT_CONTEXT>(signingCert.Handle);
        // This branch returns early, so in no-signature mode authenticated attributes are not
        // attached and dwKeySpec stays zero.
        if (noSignature)
        {
            // Алгоритм подписи id-alg-noSignature: содержимое не подписывается
            var flags = 0xF0000000u; // CRYPT_VERIFYCONTEXT
            // The acquired context replaces any provider passed to the constructor; providerName
            // and providerType come from the properties and are null and zero unless set.
            if (!NativeMethods.CryptAcquireContext(out hProviderHandle, null, providerName, providerType, flags))
            {
                var exc = new Win32Exception(Marshal.GetLastWin32Error());
                throw new InvalidOperationException($"CryptAcquireContext({providerName}, {providerType}): [{exc.Message}]. Код: [0x{exc.NativeErrorCode:x8}].");
            }
            retVal.hCryptProv = hProviderHandle.DangerousGetHandle();
            retVal.HashEncryptionAlgorithm.pszObjId = _hashEncryptionAlgorithmOidPtr = Marshal.StringToHGlobalAnsi("1.3.6.1.5.5.7.6.2");
            retVal.HashAlgorithm.pszObjId = _hashAlgorithmOidPtr = Marshal.StringToHGlobalAnsi(hashAlgorithmOid);
            retVal.pCertInfo = certContext.pCertInfo;
            // Marks the acquired context as owned, so Dispose releases it.
            freeCsp = true;
            return retVal;
        }
        else
        {
            var keySpec = 0u;
            // Если провайдер указан, то его использование в любом случае предпочтительнее, чем получение нового правами пользователя
            if ((hProviderHandle == null) || (hProviderHandle.IsInvalid))
            {
                // The native call reports the key specification and whether the caller must
                // release the provider; both are kept so that Dispose frees the handle only when
                // required.
                if (!NativeMethods.CryptAcquireCertificatePrivateKey(signingCert.Handle, 6u, nint.Zero, out hProviderHandle, ref keySpec, out freeCsp))
                {
                    var exc = new Win32Exception(Marshal.GetLastWin32Error());
                    throw new InvalidOperationException($"CryptAcquireCertificatePrivateKey: [{exc.Message}]. Код: [0x{exc.NativeErrorCode:x8}].");
                }
                keySpecification = keySpec;
                retVal.HashAlgorithm.pszObjId = _hashAlgorithmOidPtr = Marshal.StringToHGlobalAnsi(hashAlgorithmOid);
                retVal.dwKeySpec = keySpec;
                retVal.hCryptProv = hProviderHandle.DangerousGetHandle();
                retVal.pCertInfo = certContext.pCertInfo;
            }
            else
            {
                // A supplied provider is used with the key specification given to the constructor,
                // and freeCsp stays false, so the caller keeps ownership of that handle.
                retVal.HashAlgorithm.pszObjId = _hashAlgorithmOidPtr = Marshal.StringToHGlobalAnsi(hashAlgorithmOid);
                retVal.dwKeySpec = keySpecification;
                retVal.hCryptProv = hProviderHandle.DangerousGetHandle();
                retVal.pCertInfo = certContext.pCertInfo;
            }
        }
        // Zero when the list is null or empty, in which case rgAuthAttr stays a null pointer.
        retVal.cAuthAttr = rgAuthAttr?.Count ?? 0;
        if (rgAuthAttr is { Count: > 0 })
        {
            // Example: three attributes need three times the CRYPT_ATTRIBUTE size, and each
            // wrapper's structure is copied into the next slot.
            _bufrgAuthAttr = Marshal.AllocHGlobal(Marshal.SizeOf<CRYPT_ATTRIBUTE>() * rgAuthAttr.Count);
            var ptr = _bufrgAuthAttr;
            foreach (var cryptAttribute in rgAuthAttr)
            {
                Marshal.StructureToPtr(cryptAttribute.MarshalStructure(), ptr, false);
                #pragma warning disable SYSLIB0050
                ptr = IntPtr.Add(ptr, Marshal.SizeOf<CRYPT_ATTRIBUTE>());
                #pragma warning restore
            }
            retVal.rgAuthAttr = _bufrgAuthAttr;
        }
        return retVal;
    }
    protected override void Dispose(bool disposing)
    {
        // Only handles acquired by MarshalStructure with release ownership are disposed here.
        if (freeCsp)
        {
            hProviderHandle.Dispose();
        }
        if (_bufrgAuthAttr != IntPtr.Zero)
        {
            // DestroyStructure frees the memory the marshaler allocated for reference fields of
            // each copied structure before the array itself is freed.
            for (var i = 0; i < rgAuthAttr.Count; i++)
                Marshal.DestroyStructure<CRYPT_ATTRIBUTE>(IntPtr.Add(_bufrgAuthAttr, i * Marshal.SizeOf<CRYPT_ATTRIBUTE>()));
            Marshal.FreeHGlobal(_bufrgAuthAttr);
        }
        if (_hashAlgorithmOidPtr != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_hashAlgorithmOidPtr);
        }
        if (_hashEncryptionAlgorithmOidPtr != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_hashEncryptionAlgorithmOidPtr);
        }
        // Disposes the private copy made by the SigningCertificate setter.
        signingCert?.Dispose();
        if (rgAuthAttr != null)
        {
            foreach (var cryptAttribute in rgAuthAttr)
            {
                cryptAttribute.Dispose();
            }
        }
    }
}
