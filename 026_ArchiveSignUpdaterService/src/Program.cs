/*
 * Starts the sign-updater host. It reads an optional content-root switch and exits with code 1 if
 * that directory is missing. It then builds a host with archive logging, systemd and Windows
 * service support, an optional plugin config file and the Worker. Before running until shutdown,
 * it dumps the configuration at Debug level with sensitive values masked.
 */
using Archive.Configuration;
using Archive.Logger.Extensions;
using Archive.SignUpdaterService.Logging;
using Microsoft.Extensions.Options;
using NortaVio.Archive.Configuration.Management.Logging;
using NortaVio.Archive.Base;
using Archive.Configuration.Options;

namespace Archive.SignUpdaterService;

public class Program
{
    private static string ContentRoot { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Computed once at class initialization from the default ContentRoot, so a content root given
    /// by -c does not change this path.
    /// </summary>
    private static string PluginConfigPath { get; set; } =
        Path.Combine(ContentRoot, "..", "plugins", "plugin-config.json");

    public static void Main(string[] args)
    {
        var p = new Mono.Options.OptionSet
        {
            { "c|content-root=", "рабочая директория.", c => ContentRoot = c }
        };

        // Only -c/--content-root is recognized here; args also pass unchanged to
        // CreateDefaultBuilder below.
        p.Parse(args);

        if (!Directory.Exists(ContentRoot))
        {
            Console.Error.WriteLine($"Рабочая директория {ContentRoot} не существует.");
            Environment.Exit(1);
        }

        var builder = CreateHostBuilder(args);
        var host = builder.Build();
        var logger = host.Services.GetRequiredService<ILogger<Program>>();
        var configuration = host.Services.GetRequiredService<IConfiguration>();
        logger.LogDebug("Begin configuration dump.");
        foreach (var (key, value) in configuration.AsEnumerable())
            logger.LogDebug("{Key} = {Value}", key, IsSensitiveKey(key) ? "***" : value);
        logger.LogDebug("End configuration dump.");
        host.Run();
    }

    /// <summary>
    /// Case-insensitive substring match, so a key such as ConnectionStrings:Default is masked
    /// because it contains "connectionstring".
    /// </summary>
    private static bool IsSensitiveKey(string key)
    {
        return key.Contains("password", StringComparison.OrdinalIgnoreCase) ||
               key.Contains("secret", StringComparison.OrdinalIgnoreCase) ||
               key.Contains("connectionstring", StringComparison.OrdinalIgnoreCase) ||
               key.Contains("apikey", StringComparison.OrdinalIgnoreCase) ||
               key.Contains("token", StringComparison.OrdinalIgnoreCase);
    }

    public static IHostBuilder CreateHostBuilder(string[] args)
    {
        return Host.CreateDefaultBuilder(args)
            .ConfigureLogging((context, builder) =>
            {
                // Removes the default providers so that log output goes only where
                // AddArchiveLogging sends it.
                builder.ClearProviders();
                builder.AddArchiveLogging(context.Configuration);
            })
            .UseContentRoot(ContentRoot)
            .UseSystemd()
            .UseWindowsService(x => { x.ServiceName = "КриптоПро Архив. Подсистема усовершенствования подписей."; })
            .ConfigureAppConfiguration(x => { x.AddJsonFile(PluginConfigPath, optional: true); })
            .ConfigureServices((context, services) =>
            {
                ContainerConfiguration.ConfigureSignUpdaterConsumer(services, context.Configuration);
                services.AddWorkerLogging();
                services.AddHostedService<Worker>();
            });
    }
}
