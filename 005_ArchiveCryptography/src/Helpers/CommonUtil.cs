/*
 * Turns a numeric Windows error code into its message text using the kernel32 FormatMessage call.
 * The text comes from the system message table, or from the table of an already loaded module that
 * the caller names. Any failure yields false and a null message instead of an exception.
 */
using System.Runtime.InteropServices;

namespace Archive.Cryptography.Helpers;

internal class CommonUtil
{
    /// <summary>
    /// Получает описание ошибки по ее коду
    /// </summary>
    /// <param name="errorCode">Код ошибки</param>
    /// <param name="moduleName">Имя модуля, из которого извлекается сообщение</param>
    /// <param name="message">Описание ошибки</param>
    /// <returns>true в случае успеха, иначе false</returns>
    public static bool GetSystemMessage(int errorCode, string moduleName, out string message)
    {
        message = null;
        try
        {
            var str = IntPtr.Zero;
            var mod = IntPtr.Zero;
            if (!string.IsNullOrEmpty(moduleName))
            {
                // GetModuleHandle only finds a module already loaded into the process, so an
                // unloaded name gives zero and the method returns false.
                mod = GetModuleHandle(moduleName);
                if (mod == IntPtr.Zero)
                {
                    return false;
                }
            }

            // ALLOCATE_BUFFER makes FormatMessage allocate the text itself and write its address
            // into str, hence the ref argument and the LocalFree below; IGNORE_INSERTS leaves
            // placeholders as they are because no arguments are passed.
            var flags = FormatMessageFlags.FORMAT_MESSAGE_ALLOCATE_BUFFER |
                        FormatMessageFlags.FORMAT_MESSAGE_IGNORE_INSERTS |
                        (string.IsNullOrEmpty(moduleName)
                            ? FormatMessageFlags.FORMAT_MESSAGE_FROM_SYSTEM
                            : FormatMessageFlags.FORMAT_MESSAGE_FROM_HMODULE);

            // Language id 0 lets the system choose the language; a zero return means no text was
            // produced.
            if (FormatMessage(flags, mod, (uint)errorCode, 0u, ref str, 0u, IntPtr.Zero) == 0)
            {
                return false;
            }

            message = Marshal.PtrToStringAnsi(str);
            LocalFree(str);
            return true;
        }
        catch (Exception)
        {
            // Also covers a failure to load kernel32.dll, for example on a system that lacks it.
            return false;
        }
    }

    #region PInvoke

    [Flags]
    private enum FormatMessageFlags : uint
    {
        FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100,
        FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200,
        FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000,
        FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000,
        FORMAT_MESSAGE_FROM_HMODULE = 0x00000800,
        FORMAT_MESSAGE_FROM_STRING = 0x00000400
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern int FormatMessage(FormatMessageFlags dwFlags,
        IntPtr lpSource,
        uint dwMessageId,
        uint dwLanguageId,
        ref IntPtr lpBuffer,
        uint nSize,
        IntPtr Arguments);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr LocalFree(IntPtr hMem);
    
    [DllImport("kernel32.dll")]
    private static extern IntPtr GetModuleHandle(string lpModuleName);

    #endregion
}
