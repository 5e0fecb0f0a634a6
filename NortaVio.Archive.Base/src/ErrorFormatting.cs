/*
 * Turns a native (Win32 / CAdES) error code into the system's message text.
 */
using System.ComponentModel;

namespace NortaVio.Archive.Base;

public static class ErrorFormatting
{
    public static string GetMessage(int errorCode) => new Win32Exception(errorCode).Message;
}
