/*
 * Provides two views of a CRYPTOAPI_BLOB. CryptoApiBlob is a managed copy made from native memory
 * or wrapped around a byte array, and CryptoApiBlobWrapper builds a native blob from bytes.
 */
using System;
using System.Runtime.InteropServices;
using Archive.Cryptography.Helpers;
using static Archive.Cryptography.Helpers.NativeMethods;

namespace Archive.Cryptography.Models;

public class CryptoApiBlob
{
    public uint cbData;
    public byte[] pbData;

    public CryptoApiBlob(CRYPTOAPI_BLOB blob)
    {
        cbData = blob.cbData;
        pbData = new byte[blob.cbData];
        if (blob.cbData > 0)
        {
            Marshal.Copy(blob.pbData, pbData, 0, (int)blob.cbData);
        }
    }

    /// <summary>
    /// The array is stored as given, not copied, so later changes to it show through pbData.
    /// </summary>
    public CryptoApiBlob(byte[] blob)
    {
        if (blob == null)
        {
            throw new ArgumentNullException("blob");
        }
        cbData = (uint)blob.Length;
        pbData = blob;
    }
}

public class CryptoApiBlobWrapper : NativeStructureWrapper<CRYPTOAPI_BLOB>
{
    public CryptoApiBlobWrapper(byte[] data)
    {
        Data = data;
    }

    public byte[] Data { get; private set; }

    protected override CRYPTOAPI_BLOB InnerStructure { get; set; }

    protected override CRYPTOAPI_BLOB InitilizeInternal()
    {
        // Allocates exactly Data.Length bytes and copies the data in; the structure's pointer
        // refers to that allocation.
        var hMem = Alloc(Data.Length);
        Marshal.Copy(Data, 0, (nint)hMem, Data.Length);
        var nativeInfo = new CRYPTOAPI_BLOB
        {
            cbData = (uint)Data.Length,
            pbData = (nint)hMem
        };
        return nativeInfo;
    }
}
