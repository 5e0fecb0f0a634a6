/*
 * Reads a long as Unix milliseconds and returns its UTC clock time.
 */
using System;

namespace Archive.Services.LogStorageService;

internal static class Int64Extensions
{
    public static DateTime ToDateTime(this long unixTime) => DateTimeOffset.FromUnixTimeMilliseconds(unixTime).DateTime;
}
