/*
 * Owns a native cryptographic message handle from libcapi20 and closes it with CryptMsgClose when
 * the handle is disposed or finalized.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Archive.Cryptography.Models;

public sealed class SafeCryptMsgHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    /// <summary>
    /// SetLastError keeps the native error code readable through Marshal.GetLastPInvokeError after
    /// the call.
    /// </summary>
    [DllImport("libcapi20", SetLastError = true)]
    private static extern bool CryptMsgClose(nint handle);

    private SafeCryptMsgHandle() : base(true) { }

    public SafeCryptMsgHandle(nint handle) : base(true)
    {
        SetHandle(handle);
    }

    public static SafeCryptMsgHandle InvalidHandle => new(IntPtr.Zero);

    protected override bool ReleaseHandle()
    {
        return CryptMsgClose(DangerousGetHandle());
    }
}
