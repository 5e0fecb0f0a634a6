// Registers the archive's Serilog logger (ArchiveLogger: the "Serilog" section, or the default file log) as the logging provider.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;

namespace Archive.Logger.Extensions;

public static class LoggingBuilderExtensions
{
    public static ILoggingBuilder AddArchiveLogging(this ILoggingBuilder builder, IConfiguration configuration)
    {
        return builder.AddSerilog(ArchiveLogger.Get(configuration), dispose: true);
    }
}
