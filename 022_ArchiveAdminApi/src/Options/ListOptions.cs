/*
 * Handles the list verb: after checking the entity type and the content root, it builds a host
 * from that root's configuration and reads all superusers through the user repository. It prints
 * them to standard output as tab-separated rows under a header line. Logging stays off unless
 * --verbose is given.
 */
using System;
using System.IO;
using Archive.DAL;
using Archive.DAL.UsersRepository;
using Archive.Logger.Extensions;
using CommandLine;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Archive.AdminApi.Options;

[Verb("list", HelpText = "List entities in Archive.")]
public class ListOptions
{
    [Option('c', "content-root", Required = false, HelpText = "Content root path.")]
    public string OptContentRoot { get; set; }

    [Option('t', "type", Required = false, HelpText = "Type of entity to list.")]
    public string OptEntityType { get; set; }

    [Option('v', "verbose", Required = false, Default = false, HelpText = "Enable logging as set up in configuration file.")]
    public bool OptVerbose { get; set; }

    public static void Act(ListOptions options)
    {
        // Only the superuser type is defined. An absent or unknown value, or a number that matches
        // no member, prints the error and sets exit code 1.
        if (!Enum.TryParse(options.OptEntityType, ignoreCase: true, out EntityType entityType) || !Enum.IsDefined(entityType))
        {
            Console.Error.WriteLine("Неизвестный тип добавляемого объекта. Доступные типы: superuser.");
            Environment.ExitCode = 1;
            return;
        }

        if (entityType == EntityType.Superuser)
        {
            ListSuperusers(options);
        }
    }

    private static void ListSuperusers(ListOptions options)
    {
        var contentRootPath = options.OptContentRoot ?? AppDomain.CurrentDomain.BaseDirectory;
        if (!Directory.Exists(contentRootPath))
        {
            Console.Error.WriteLine($"Рабочая директория \"{contentRootPath}\" не существует.");
            Environment.ExitCode = 1;
            return;
        }

        var settings = new HostApplicationBuilderSettings
        {
            ContentRootPath = contentRootPath
        };

        var builder = Host.CreateApplicationBuilder(settings);

        // Очищаем базовые провайдеры логгера, потому что console, debug и другие провайдеры логгера не должны быть задействованы.
        builder.Logging.ClearProviders();
        if (options.OptVerbose)
        {
            builder.Logging.AddArchiveLogging(builder.Configuration);
        }

        builder.Services.AddDal(builder.Configuration, CertificateRepositoryType.Admin);

        using var host = builder.Build();

        using var scope = host.Services.CreateScope();
        var usersRepository = scope.ServiceProvider.GetRequiredService<IUserRepository>();
        // Act is synchronous, so it blocks on the task. A failure in the query surfaces here as an
        // AggregateException before anything is printed.
        var getSuperusersTask = usersRepository.GetSuperusersAsync();
        getSuperusersTask.Wait();
        Console.WriteLine("Id\tThumbprint\t\t\t\t\tName");
        foreach (var item in getSuperusersTask.Result)
        {
            // Each row prints Id, the thumbprint of the superuser's Certificate, and Name, for
            // example "3\t<thumbprint>\tsuperuser". An empty result prints only the header.
            Console.WriteLine($"{item.Id}\t{item.Certificate.Thumbprint}\t{item.Name}");
        }
    }

    private enum EntityType
    {
        Superuser = 1,
    }
}
