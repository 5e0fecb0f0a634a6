/*
 * Holds blob bytes in a managed array and produces a native CRYPTOAPI_BLOB on demand, from caller
 * data or from a copy of an existing native blob. The native buffer is allocated on first use and
 * freed by Dispose.
 */
using System;
using System.Runtime.InteropServices;
using Archive.Cryptography.Helpers;

namespace Archive.Cryptography.Models;

// ReSharper disable once InconsistentNaming

public class CryptDataBlob : QSMarshalDisposer<CRYPTOAPI_BLOB>
{
    public byte[] Data { get; }
    private nint _dataPtr = IntPtr.Zero;

    public CryptDataBlob(byte[] data = null)
    {
        this.Data = data;
    }

    public CryptDataBlob(CRYPTOAPI_BLOB nativeBlob)
    {
        // A zero-length native blob becomes null Data, which MarshalStructure turns back into a
        // zero-length blob with a null pointer.
        if (nativeBlob.cbData == 0)
        {
            Data = null;
            return;
        }
        this.Data = new byte[nativeBlob.cbData];
        Marshal.Copy(nativeBlob.pbData, this.Data, 0, (int)nativeBlob.cbData);
    }

    public override CRYPTOAPI_BLOB MarshalStructure()
    {
        if (Data == null)
        {
            return new CRYPTOAPI_BLOB { cbData = 0, pbData = IntPtr.Zero };
        }
        // Native memory is allocated on the first call and reused by later calls; Dispose frees it.
        if (this._dataPtr == IntPtr.Zero)
        {
            this._dataPtr = Marshal.AllocHGlobal(Marshal.SizeOf<byte>()*Data.Length);
        }
        // The bytes are copied again on every call, so edits to the array's contents reach native
        // memory.
        Marshal.Copy(Data, 0, _dataPtr, Data.Length);
        return new CRYPTOAPI_BLOB { cbData = (uint)Data.Length, pbData = _dataPtr };
    }

    protected override void Dispose(bool disposeOnlyUnmanaged)
    {
        // Clearing the pointer makes a second Dispose do nothing.
        if (IntPtr.Zero != _dataPtr)
        {
            Marshal.FreeHGlobal(_dataPtr);
            _dataPtr = IntPtr.Zero;
        }
    }
}
