/*
 * Pins a managed object so native code can use its address, and releases the pin on Dispose or, if
 * Dispose is never called, in the finalizer.
 */
using System.Security.Cryptography;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using static Archive.Cryptography.Helpers.NativeMethods;

namespace Archive.Cryptography.Models;
// ReSharper disable once InconsistentNaming



public sealed class GCPinnedSafeHandle : IDisposable
{
    private GCHandle hGC;

    public GCPinnedSafeHandle(object obj)
    {
        // Pinning throws for objects that contain references.
        hGC = GCHandle.Alloc(obj, GCHandleType.Pinned);
        Handle = hGC.AddrOfPinnedObject();
    }

    /// <summary>
    /// The address is not cleared on release, so it must not be used after Dispose.
    /// </summary>
    public nint Handle { get; }

    public void Dispose()
    {
        DisposeInternal();
        GC.SuppressFinalize(this);
    }

    private void DisposeInternal()
    {
        // IsAllocated is false after Free, so a repeated Dispose or a later finalizer run does
        // nothing.
        if (hGC.IsAllocated)
        {
            hGC.Free();
        }
    }

    ~GCPinnedSafeHandle() => DisposeInternal();
}
