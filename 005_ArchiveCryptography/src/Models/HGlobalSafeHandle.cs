/*
 * Holds a block of unmanaged memory, either wrapping a given pointer or allocating one with
 * Marshal.AllocHGlobal, and frees it with Marshal.FreeHGlobal on disposal when it owns the block.
 * The implicit conversion hands out the raw pointer without adding a reference.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

/// <summary>
/// Описывает логический дескриптор для памяти выделенной через Marshal.AllocHGlobal.
/// </summary>
public sealed class HGlobalSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    /// <summary>
    /// With isOwner false, disposal leaves the memory alone, for blocks that are owned elsewhere.
    /// </summary>
    public HGlobalSafeHandle(nint handle, bool isOwner) : base(isOwner)
    {
        SetHandle(handle);
    }

    public HGlobalSafeHandle(nint handle) : base(true)
    {
        SetHandle(handle);
    }

    public HGlobalSafeHandle(int nbytes) : base(true)
    {
        AllocateAndSetHandle(nbytes);
    }

    public HGlobalSafeHandle(uint nbytes) : base(true)
    {
        // checked makes sizes above int.MaxValue throw OverflowException instead of wrapping to a
        // negative count.
        var nnbytes = checked((int)nbytes);
        AllocateAndSetHandle(nnbytes);
    }

    private void AllocateAndSetHandle(int nbytes)
    {
        var h = Marshal.AllocHGlobal(nbytes);
        SetHandle(h);
    }

    /// <summary>
    /// The public default ctor is required to let P/Invoke marshal return values.
    /// </summary>
    public HGlobalSafeHandle() : base(true) { }

    public static HGlobalSafeHandle InvalidHandle => new(IntPtr.Zero, true);

    protected override bool ReleaseHandle()
    {
        Marshal.FreeHGlobal(DangerousGetHandle());
        SetHandle(IntPtr.Zero);

        return true;
    }

    public static implicit operator nint(HGlobalSafeHandle handle) => handle.DangerousGetHandle();
}
