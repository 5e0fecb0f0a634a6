/*
 * Flags for hash creation; None, equal to 0, is the only defined value.
 */
namespace Archive.Cryptography.Models;

[Flags]
public enum CryptCreateHashFlags
{
    None = 0
}
