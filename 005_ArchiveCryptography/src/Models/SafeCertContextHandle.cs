/*
 * Owns a native certificate context pointer and frees it through
 * NativeMethods.CertFreeCertificateContext when the handle is disposed or finalized.
 */
using System;
using Archive.Cryptography.Helpers;
using Microsoft.Win32.SafeHandles;

namespace Archive.Cryptography.Models;

public sealed class SafeCertContextHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    private SafeCertContextHandle() : base(true) { }

    internal SafeCertContextHandle(IntPtr handle) : base(true)
    {
        SetHandle(handle);
    }

    /// <summary>
    /// Each access builds a new zero-pointer instance, which IsInvalid reports as invalid, so it is
    /// never released.
    /// </summary>
    public static SafeCertContextHandle InvalidHandle => new SafeCertContextHandle(IntPtr.Zero);

    protected override bool ReleaseHandle() => NativeMethods.CertFreeCertificateContext(handle);
}
