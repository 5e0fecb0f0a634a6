/*
 * Builds and runs the generic host for the queue consumer service. Logging is replaced by the
 * archive providers; the message broker, callback manager, repositories, database context,
 * license, plugins and consumers are registered; and Worker runs as the hosted service. The
 * content root defaults to the executable's directory and can be set with "-c <path>". The
 * optional plugin configuration file path is derived from that root.
 */
using Archive.BL.Ca.Documents;
using Archive.BL.NotificationLogic;
using Archive.Common.Utilities.License;
using Archive.Configuration;
using Archive.Configuration.Options;
using Archive.DAL;
using Archive.DAL.DocumentRepository;
using Archive.DAL.UsersRepository;
using Archive.Logger.Extensions;
using Archive.Logger.TimeTracer;
using Archive.Services.MessageBroker;
using Archive.Services.MessageBroker.Consumer;
using NortaVio.Archive.Configuration.Management;
using NortaVio.Archive.Consumer.Service;
using NortaVio.Archive.Consumer.Service.Models;
using NortaVio.Archive.Consumer.Service.Models.Loggers;
using NortaVio.Archive.Plugins.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.IO;

namespace NortaVio.Archive.Consumer.Service;

public class Program
{
    private static string ContentRoot { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Computed on each read, so it follows a ContentRoot changed in Main; for a root of
    /// /opt/app/bin it resolves to /opt/app/plugins/plugin-config.json.
    /// </summary>
    private static string PluginConfigPath {
        get => Path.Combine(ContentRoot, "..", "plugins", "plugin-config.json");
    }

    public static void Main(string[] args)
    {
        // если запущен через systemd, встроенный делегат использует CurrentDirectory, нужно передать правильный путь к конфигу
        if (args.Length == 2 && args[0] == "-c")
        {
            ContentRoot = args[1];
        }

        var host = Host.CreateDefaultBuilder(args)
        .ConfigureLogging((context, builder) =>
        {
            // Removes the default providers so that only the archive logging configured from
            // settings writes output.
            builder.ClearProviders();
            builder.AddArchiveLogging(context.Configuration);
        })
        .ConfigureServices((context, services) =>
        {
            services.AddRabbitMqLegacy(context.Configuration);

            // A singleton is enough because CallbackManager creates its own scope for each
            // message, so the scoped repositories below are never held past one message.
            services.AddSingleton<ICallbackManager, CallbackManager>();
            services.AddOptionsManager<GeneralOptions>(context.Configuration);
            services.UseLicense(context.Configuration);
            services.AddNotifications();
            services.AddContainerRepository();
            services.AddScoped<IUserRepository, UserRepository>();
            services.AddScoped<IReportRepository, ReportRepository>();
            services.AddSingleton<ReportRepositoryLogger>();
            services.ConfigureDbContext(context.Configuration);

            services.AddSingleton<ICallbackManagerLogger, CallbackManagerLogger>();
            services.UseTimeTracer(context.Configuration);
            services.AddRabbitMqConsumers(context.Configuration);
            services.UseDocumentConsumer(context.Configuration);
            services.AddPlugins(context.Configuration);

            services.AddHostedService<Worker>();
        })
        .UseContentRoot(ContentRoot)
        .UseSystemd()
        .UseWindowsService(x => x.ServiceName = "ПримерСофт Архив. Обработчик очередей.")
        .ConfigureAppConfiguration(x => x.AddJsonFile(PluginConfigPath, true))
        .Build();

        host.Run();
    }
}
