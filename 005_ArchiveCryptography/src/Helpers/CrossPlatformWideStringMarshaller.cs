using System.Runtime.InteropServices;
using System.Text;

namespace Archive.Cryptography.Helpers;

/// <summary>
/// Moves strings between managed code and null-terminated UTF-32 buffers in unmanaged memory. Each
/// character takes four bytes.
/// </summary>
public static class CrossPlatformWideStringMarshaller
{
    /// <summary>
    /// This caps the search for a terminator at 32768 characters, which is 131072 bytes.
    /// </summary>
    private const int CharAmountCapDefault = 32768;

    // Размер одного символа wide-строки в байтах (UTF-32).
    private const int CharSize = 4;

    private static readonly Encoding WideStringEncoding = Encoding.UTF32;

    // -----------------------------------------------------------------------
    // Free
    // -----------------------------------------------------------------------

    /// <summary>
    /// Освобождает память, выделенную под wide-строку.
    /// </summary>
    public static void Free(IntPtr wideStringPtr)
    {
        if (wideStringPtr == IntPtr.Zero)
        {
            return;
        }

        // Only pointers returned by ToNative may be passed here, since they come from
        // AllocHGlobal.
        Marshal.FreeHGlobal(wideStringPtr);
    }

    // -----------------------------------------------------------------------
    // Default -> ToNative
    // -----------------------------------------------------------------------

    /// <summary>
    /// Выделяет память и возвращает указатель на нативную кодировку wide-строки.
    /// </summary>
    public static IntPtr ToNative(string managedString)
    {
        if (managedString == null)
        {
            return IntPtr.Zero;
        }

        // For example, "ab" becomes 8 bytes of text plus a 4-byte zero terminator, 12 bytes in
        // all.
        byte[] wsBytes = ToWideStringZeroTerminated(managedString);
        // The caller owns this block and must release it with Free.
        var mem = Marshal.AllocHGlobal(wsBytes.Length);
        Marshal.Copy(wsBytes, 0, mem, wsBytes.Length);
        return mem;
    }

    // -----------------------------------------------------------------------
    // Default -> ToManaged
    // -----------------------------------------------------------------------

    /// <summary>
    /// Конвертирует нативную wide-строку в managed-строку.
    /// </summary>
    public static string ToManaged(IntPtr wideStringPtr)
    {
        if (wideStringPtr == IntPtr.Zero)
        {
            return null;
        }

        // A null result covers an unreadable buffer and a buffer with no terminator within the
        // cap.
        if (!TryGetWideStringCharAmount(wideStringPtr, out var charAmount))
        {
            return null;
        }

        // The terminator is not copied, so the string holds only charAmount characters.
        var bytes = new byte[charAmount * CharSize];
        Marshal.Copy(wideStringPtr, bytes, 0, charAmount * CharSize);
        return WideStringEncoding.GetString(bytes);
    }

    // -----------------------------------------------------------------------
    // Public helpers
    // -----------------------------------------------------------------------

    public static string GetString(byte[] bytes)
    {
        return WideStringEncoding.GetString(bytes);
    }

    public static byte[] GetBytes(string str)
    {
        return WideStringEncoding.GetBytes(str);
    }

    // -----------------------------------------------------------------------
    // Private helpers
    // -----------------------------------------------------------------------

    /// <summary>
    /// Последовательно читает CharSize байт в поисках нулевого терминатора,
    /// не превышая amountCap символов. При ошибке чтения памяти возвращает false.
    /// </summary>
    /// <param name="wideStringPtr">Указатель на строку</param>
    /// <param name="amount">Длина строки в символах</param>
    /// <param name="amountCap">Макс. кол-во символов для обработки</param>
    /// <returns>
    /// false, если выход за пределы памяти
    /// false, если достиг кап без поиска 0
    /// </returns>
    private static bool TryGetWideStringCharAmount(IntPtr wideStringPtr, out int amount, int amountCap = CharAmountCapDefault)
    {
        var currentCharBytes = new byte[CharSize];
        var charAmount = 0;

        try
        {
            for (var i = 0; i < amountCap; i++)
            {
                // A character counts as the terminator only if all four of its bytes are zero.
                Marshal.Copy(wideStringPtr + CharSize * i, currentCharBytes, 0, CharSize);
                if (Or(currentCharBytes) == 0)
                {
                    break;
                }

                charAmount++;
            }
        }
        catch (Exception)
        {
            // An access fault during the scan is caught here and reported as false rather than
            // thrown.
            amount = -1;
            return false;
        }

        // Достигнут кап, а нулевой терминатор в строке так и не найден
        if (charAmount == amountCap)
        {
            amount = -1;
            return false;
        }

        amount = charAmount;
        return true;
    }

    /// <summary>
    /// Бинарное ИЛИ по всем байтам массива. Результат 0 означает, что все байты равны 0
    /// </summary>
    private static int Or(byte[] bytes)
    {
        var result = 0;
        for (var i = 0; i < bytes.Length; i++)
        {
            result |= bytes[i];
        }

        return result;
    }

    /// <summary>
    /// Кодирует строку в UTF‑32 и добавляет нулевой терминатор (4 байта).
    /// </summary>
    private static byte[] ToWideStringZeroTerminated(string str)
    {
        // If str is empty this gives zero bytes, so the result is the 4-byte terminator alone.
        var bytes = WideStringEncoding.GetBytes(str);
        // Нулевой терминатор для UTF-32 — [0x00, 0x00, 0x00, 0x00]
        Array.Resize(ref bytes, bytes.Length + CharSize);
        return bytes;
    }
}
