/*
 * Starts the long-running web service for the default run verb. It checks the content root, then
 * builds a generic host with archive-only logging, systemd integration, an optional plugin
 * configuration file and the Startup class, and blocks in Run until shutdown.
 */
using System;
using System.IO;
using Archive.Logger.Extensions;
using CommandLine;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Archive.AdminApi.Options;

[Verb("run", isDefault: true, HelpText = "Run application.")]
public class RunOptions
{
    [Option('c', "content-root", Required = false, HelpText = "Content root path.")]
    public string ContentRootPath { get; set; }

    public static void Act(RunOptions options, string[] args)
    {
        var pathContent = options.ContentRootPath ?? AppDomain.CurrentDomain.BaseDirectory;

        if (!Directory.Exists(pathContent))
        {
            Console.Error.WriteLine($"Рабочая директория \"{pathContent}\" не существует.");
            Environment.ExitCode = 1;
            return;
        }

        // The path resolves one level above the content root; for example, /srv/app/bin gives
        // /srv/app/bin/../plugins/plugin-config.json. The file is added as optional, so a missing
        // file is skipped.
        var pluginConfigPath = Path.Combine(pathContent, "..", "plugins", "plugin-config.json");

        IHostBuilder builder = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args)
            .ConfigureLogging((context, builder) =>
            {
                // Очищаем базовые провайдеры логгера, потому что console, debug и другие провайдеры логгера не должны быть задействованы.
                builder.ClearProviders();

                // Войной архивный провайдер логгирования чтобы архивные логи не смешивались со всеми остальными.
                builder.AddArchiveLogging(context.Configuration);
            })
            .UseContentRoot(pathContent)
            .UseSystemd()
            .ConfigureAppConfiguration(x => x.AddJsonFile(pluginConfigPath, optional: true))
            .ConfigureWebHostDefaults(x => x.UseStartup<Startup>());

        IHost host = builder.Build();
        // Run blocks until the host stops, so this call returns only at shutdown.
        host.Run();
    }
}
