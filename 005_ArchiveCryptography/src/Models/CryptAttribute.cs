/*
 * Moves CryptoAPI attributes across the managed/native boundary in both directions. CryptAttribute
 * copies a native attribute, or a single type/value pair, into managed blobs that own their bytes.
 * CryptAttributeWrapper goes the other way: InitilizeInternal lays out each value wrapper's native
 * blob in one allocated array and returns a structure that points at it. Its Dispose releases
 * those value wrappers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Archive.Cryptography.Helpers;
using static Archive.Cryptography.Helpers.NativeMethods;

namespace Archive.Cryptography.Models;

#region Обертки вида NativeStructureWrapper<XXX>

public class CryptAttribute
{
    public string pszObjId;
    public uint cValue;
    public CryptoApiBlob[] rgValue;

    internal CryptAttribute(CRYPT_ATTRIBUTE blob)
    {
        pszObjId = blob.pszObjId;
        cValue = blob.cValue;
        // The array is always sized by cValue, so zero values give an empty array and rgValue is
        // never read.
        rgValue = new CryptoApiBlob[blob.cValue];
        if (blob.cValue > 0)
        {
            var ptr = blob.rgValue;
            for (var i = 0; i < blob.cValue; i++)
            {
                // Each native blob's bytes are copied, so the object stays valid after the native
                // attribute memory is freed.
                var nativeBlob = (CRYPTOAPI_BLOB)Marshal.PtrToStructure(ptr, typeof(CRYPTOAPI_BLOB));
                rgValue[i] = new CryptoApiBlob(nativeBlob);
                ptr = ptr + Marshal.SizeOf(typeof(CRYPTOAPI_BLOB));
            }
        }
    }

    /// <summary>
    /// Builds a single-value attribute from one type/value pair; cValue is set to one.
    /// </summary>
    internal CryptAttribute(CRYPT_ATTRIBUTE_TYPE_VALUE cryptAttribute)
    {
        this.pszObjId = cryptAttribute.pszObjId;
        this.cValue = 1;
        this.rgValue = new []
        {
            new CryptoApiBlob(cryptAttribute.Value)
        };
    }
}

public sealed class CryptAttributeWrapper : NativeStructureWrapper<CRYPT_ATTRIBUTE>
{
    public CryptAttributeWrapper(string oid, IList<CryptoApiBlobWrapper> blobs)
    {
        Oid = oid ?? throw new ArgumentNullException("oid");
        Blobs = blobs ?? throw new ArgumentNullException("blobs");
    }

    public CryptAttributeWrapper()
    { 
    }

    public string Oid { get; set; }

    public IList<CryptoApiBlobWrapper> Blobs { get; set; }

    protected override CRYPT_ATTRIBUTE InnerStructure { get; set; }

    protected override CRYPT_ATTRIBUTE InitilizeInternal()
    {
        var retVal = new CRYPT_ATTRIBUTE
        {
            pszObjId = Oid,
            cValue = (uint)(Blobs?.Count ?? 0)
        };
        // 3. Маршалинг значения BlobValue
        if (Blobs == null || Blobs.Count == 0)
	    {
            // An empty or missing value list is rejected, so a built attribute always has a cValue
            // of at least one.
            throw new ArgumentNullException("Blobs");
	    }
        var hMem = Alloc(Blobs.Count * Marshal.SizeOf<CRYPTOAPI_BLOB>());
        var valuePtr = hMem.DangerousGetHandle();
        // Example: two blobs fill two consecutive CRYPTOAPI_BLOB slots, each holding a length and
        // a pointer to that blob's own bytes.
        foreach (var blob in Blobs)
        {
            var blobStruct = blob.MarshalStructure();
            Marshal.StructureToPtr(blobStruct, valuePtr, false);
            valuePtr = IntPtr.Add(valuePtr, Marshal.SizeOf(blobStruct));
        }
        retVal.rgValue = (nint)hMem;
        return retVal;
    }
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // With no blobs there is nothing to release beyond the base class, so the object is only
        // marked as disposed.
        if (Blobs is null or { Count: 0 })
        {
            disposed = true;
            return;
        }
        foreach (var blob in Blobs)
        {
            blob.Dispose();
        }
        disposed = true;
    }
}
#endregion
