/*
 * Converts a DateTime to whole Unix seconds through a DateTimeOffset cast.
 */
using System;

namespace Archive.Services.LogStorageService;

internal static class DateTimeExtensions
{
    public static long ToUnixTime(this DateTime time) => ((DateTimeOffset)time).ToUnixTimeSeconds();
}
