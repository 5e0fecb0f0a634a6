/*
 * Builds the native signed-message encoding structure from managed signer wrappers and a
 * certificate collection, copying everything it points to into unmanaged memory that this object
 * owns. MarshalStructure fills cbSize, then marshals the signer list into one allocated slot. It
 * also copies each certificate's encoded bytes into a buffer of its own and records those buffers
 * in a blob array. The returned structure holds raw pointers into these buffers, so it is valid
 * only until Dispose releases them.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Archive.Cryptography.Helpers;
using static Archive.Cryptography.Helpers.NativeMethods;

namespace Archive.Cryptography.Models;

/// <summary>
/// Обертка позволяет автоматизировать процесс создания маршалированных структур в целях вызова неуправляемого кода
/// </summary>
public class CMsgSignedEncodeInfoWrapper : QSMarshalDisposer<CMSG_SIGNED_ENCODE_INFO>
{
    /// <summary>
    /// Размер структуры в памяти (размер заголовка в байтах)
    /// </summary>
    public readonly int cbSize = Marshal.SizeOf(typeof(CMSG_SIGNED_ENCODE_INFO));

    public List<CMsgSignerEncodeInfoWrapper> rgSigners;

    public X509Certificate2Collection rgCertEncoded;

    private HGlobalSafeHandle _rgSigners = HGlobalSafeHandle.InvalidHandle;

    private HGlobalSafeHandle _rgCertEncoded = HGlobalSafeHandle.InvalidHandle;

    /// <summary>
    /// Holds one buffer per certificate, so the pbData pointers written into the blob array stay
    /// allocated until Dispose.
    /// </summary>
    private readonly List<HGlobalSafeHandle> _certBlobs = new List<HGlobalSafeHandle>();

    /// <summary>
    /// Метод имплементирует маршалинг структуры
    /// </summary>
    /// <returns></returns>
    public override CMSG_SIGNED_ENCODE_INFO MarshalStructure()
    {
        var retVal = new CMSG_SIGNED_ENCODE_INFO { cbSize = cbSize };
        // Only the first signer is written, into a buffer sized by that signer's own cbSize, so
        // cSigners is one whenever the list is non-empty and zero otherwise.
        if (rgSigners is { Count: > 0 })
        {
            _rgSigners = new HGlobalSafeHandle(rgSigners[0].cbSize);
            Marshal.StructureToPtr(rgSigners[0].MarshalStructure(), _rgSigners.DangerousGetHandle(), false);
            retVal.cSigners = 1;
            retVal.rgSigners = _rgSigners.DangerousGetHandle();
        }
        if (rgCertEncoded is { Count: > 0 })
        {
            _rgCertEncoded = new HGlobalSafeHandle(rgCertEncoded.Count * Marshal.SizeOf(typeof(CRYPTOAPI_BLOB)));
            var ptr = _rgCertEncoded.DangerousGetHandle();
            foreach (var cert in rgCertEncoded)
            {
                // Reads the native certificate context behind the handle to reach its encoded
                // bytes, which are copied out and then into a new buffer owned by this wrapper.
                var certContext = Marshal.PtrToStructure<CERT_CONTEXT>(cert.Handle);
                var ownerdata = NativeMethods.PtrToArray(certContext.pbCertEncoded, certContext.cbCertEncoded);
                var blobHandle = new HGlobalSafeHandle(ownerdata.Length);
                _certBlobs.Add(blobHandle);
                var certBlob = new CRYPTOAPI_BLOB { cbData = (uint)ownerdata.Length, pbData = (nint)blobHandle };
                Marshal.Copy(ownerdata, 0, certBlob.pbData, ownerdata.Length);
                Marshal.StructureToPtr(certBlob, ptr, false);
                // Example: with three certificates the array holds three CRYPTOAPI_BLOB entries,
                // and the pointer moves forward one entry size per step.
                ptr += Marshal.SizeOf(typeof(CRYPTOAPI_BLOB));
            }
            retVal.cCertEncoded = rgCertEncoded.Count;
            retVal.rgCertEncoded = _rgCertEncoded.DangerousGetHandle();
        }
        return retVal;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _rgSigners.Dispose();
        _rgCertEncoded.Dispose();
        foreach (var blob in _certBlobs)
            blob.Dispose();
        _certBlobs.Clear();
    }
}
