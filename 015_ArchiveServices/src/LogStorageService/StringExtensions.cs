/*
 * Maps a log level name to LogLevel, ignoring case, and falls back to Information when the name
 * doesn't parse.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Archive.Services.LogStorageService;

public static class StringExtensions
{
    public static LogLevel ToLogLevel(this string logLevelName)
    {
        if (!Enum.TryParse<LogLevel>(logLevelName, ignoreCase: true, out var logLevel))
        {
            return LogLevel.Information;
        }

        return logLevel;
    }
}
