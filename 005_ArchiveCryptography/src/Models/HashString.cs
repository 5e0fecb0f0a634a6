/*
 * A value object that wraps raw hash bytes, created through two factories that return a result
 * instead of throwing. One factory checks a byte array; the other parses a hex string and then
 * reuses the byte check. Equality compares the bytes one by one, and the text form is hexadecimal.
 */
using System.Diagnostics;
using NortaVio.Archive.Base;

namespace Archive.Cryptography.Models;

public class HashString : ValueObject
{
    public required byte[] Raw { get; init; }

    public static Result<HashString, HashStringCreateBytesError> Create(byte[] raw)
    {
        if (raw.Length == 0)
        {
            return Result.Err<HashString, HashStringCreateBytesError>(HashStringCreateBytesError.EmptyArray);
        }
        return Result.Ok<HashString, HashStringCreateBytesError>(new HashString { Raw = raw });
    }

    public static Result<HashString, HashStringCreateStringError> Create(string hex)
    {
        if (string.IsNullOrWhiteSpace(hex))
        {
            return Result.Err<HashString, HashStringCreateStringError>(HashStringCreateStringError.EmptyString);
        }
        byte[] salt;
        try
        {
            // Example: " AbCd " trims and lowercases to "abcd" and decodes to 0xAB, 0xCD, while
            // "abc" has odd length and becomes InvalidStringFormat.
            salt = Convert.FromHexString(hex.Trim().ToLower());
        }
        catch (Exception)
        {
            return Result.Err<HashString, HashStringCreateStringError>(HashStringCreateStringError.InvalidStringFormat);
        }
        var result = Create(salt);
        if (result.IsErr)
        {
            // The byte-level empty error maps to EmptyString; any other error code is treated as
            // impossible.
            return result.Error switch
            {
                HashStringCreateBytesError.EmptyArray => Result.Err<HashString, HashStringCreateStringError>(HashStringCreateStringError.EmptyString),
                _ => throw new UnreachableException()
            };
        }
        return Result.Ok<HashString, HashStringCreateStringError>(result.Value);
    }

    protected override IEnumerable<object> GetEqualityComponents()
    {
        foreach (var b in Raw)
        {
            yield return b;
        }
    }

    /// <summary>
    /// Convert.ToHexString writes uppercase, so the bytes 0xAB, 0xCD print as ABCD.
    /// </summary>
    public override string ToString() => Convert.ToHexString(Raw);

    public enum HashStringCreateBytesError
    {
        Ok,
        EmptyArray
    }

    public enum HashStringCreateStringError
    {
        Ok,
        EmptyString,
        InvalidStringFormat
    }
}
