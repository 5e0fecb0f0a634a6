using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Extensions.Logging;
using Serilog.Formatting.Json;
using System.Text.Json;

namespace Archive.Logger;

/// <summary>
/// Provides static methods to create Serilog loggers for file-based logging with configurable rolling intervals.
/// </summary>
internal static class ArchiveLogger
{
    private const string ConfigurationSectionName = "Serilog";
    
    static readonly string s_baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
    static readonly string s_defaultLogFilePath = Path.Combine(s_baseDirectory, "logs", "log.log");

    #pragma warning disable CA1416
    /// <summary>
    /// Creates a new instance of <see cref="Serilog.Core.Logger"/> configured via application settings, or falls back to <see cref="CreateDefaultLogger"/> if no configuration is found.
    /// </summary>
    /// <param name="configuration">Application configuration holding a "Serilog" section (optional).</param>
    /// <returns>A <see cref="Serilog.Core.Logger"/> instance configured either via application configuration or the default settings defined in code.</returns>
    public static Serilog.Core.Logger Get(IConfiguration? configuration = null)
    {
        if (configuration is null)
            return CreateDefaultLogger();

        if (!configuration.GetSection(ConfigurationSectionName).Exists())
            return CreateDefaultLogger();

        return new LoggerConfiguration().ReadFrom
                                        .Configuration(configuration)
                                        .CreateLogger();
    }
    #pragma warning restore CA1416

    /// <summary>
    /// Creates a new instance of <see cref="Serilog.Core.Logger"/> configured to write to a default file location with sensible defaults.
    /// </summary>
    /// <returns>A <see cref="Serilog.Core.Logger"/> instance configured for file-based logging at the application's base directory under "logs" with a daily rolling interval, rolling on a 1 GB size limit, a minimum level of Verbose, and a rolling limit of 31 files.</returns>
    private static Serilog.Core.Logger CreateDefaultLogger()
    {
        return new LoggerConfiguration().WriteTo
                                        .File(path          : s_defaultLogFilePath,
                                              restrictedToMinimumLevel: LogEventLevel.Verbose,
                                              outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                              fileSizeLimitBytes: 1073741824,
                                              shared            : false,
                                              rollingInterval   : RollingInterval.Day,
                                              rollOnFileSizeLimit: true,
                                              retainedFileCountLimit: 31)
                                        .CreateLogger();
    }
}
