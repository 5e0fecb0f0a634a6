/*
 * Handles the remove verb for superusers: it checks the entity type, the id from the command line
 * and the content root, then builds a host from that root's configuration to reach the user
 * repository. The superuser is deleted only after an existence check, so an unknown id ends with
 * an error on standard error and exit code 1 rather than a delete call. Argument failures return
 * before the host is built.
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

[Verb("remove", HelpText = "Remove entities from Archive.")]
public class RemoveOptions
{
    [Option('c', "content-root", Required = false, HelpText = "Content root path.")]
    public string OptContentRoot { get; set; }

    [Option('t', "type", Required = false, HelpText = "Type of entity to add.")]
    public string OptEntityType { get; set; }

    [Option("id", Required = false, HelpText = "Entity unique identifier.")]
    public string OptId { get; set; }

    [Option('v', "verbose", Required = false, Default = false, HelpText = "Enable logging as set up in configuration file.")]
    public bool OptVerbose { get; set; }

    public static void Act(RemoveOptions options)
    {
        // A null, unknown or undefined numeric type fails here; for example, "2" parses but is not
        // a member.
        if (!Enum.TryParse(options.OptEntityType, ignoreCase: true, out EntityType entityType) || !Enum.IsDefined(entityType))
        {
            Console.Error.WriteLine("Неизвестный тип добавляемого объекта. Доступные типы: superuser.");
            Environment.ExitCode = 1;
            return;
        }

        if (entityType == EntityType.Superuser)
        {
            RemoveSuperuser(options);
        }
    }

    private static void RemoveSuperuser(RemoveOptions options)
    {
        // The id is trimmed first so that surrounding spaces are accepted. A missing --id gives
        // null and takes the blank branch.
        var stringSuperuserId = options.OptId?.Trim();
        if (string.IsNullOrWhiteSpace(stringSuperuserId))
        {
            Console.Error.WriteLine("Идентификатор суперпользователя не может быть пустым.");
            Environment.ExitCode = 1;
            return;
        }

        // int.TryParse rejects text such as "abc" and numbers outside the int range, such as
        // "3000000000".
        if (!int.TryParse(stringSuperuserId, out var superuserId))
        {
            Console.Error.WriteLine("Идентификатор суперпользователя должен быть числом.");
            Environment.ExitCode = 1;
            return;
        }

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

        // The logging providers were cleared above, so only --verbose turns on output. The data
        // layer is registered with the Admin certificate repository type.
        builder.Services.AddDal(builder.Configuration, CertificateRepositoryType.Admin);

        using var host = builder.Build();

        using var scope = host.Services.CreateScope();
        var usersRepository = scope.ServiceProvider.GetRequiredService<IUserRepository>();
        var exists = usersRepository.ExistsSuperuserAsync(superuserId).Result;
        if (!exists)
        {
            Console.Error.WriteLine($"Суперпользователь не найден с идентификатором {superuserId}.");
            Environment.ExitCode = 1;
            return;
        }

        // Wait blocks until the delete finishes. An exception from it surfaces as an
        // AggregateException and ends the command.
        usersRepository.DeleteSuperuserAsync(superuserId).Wait();
    }

    private enum EntityType
    {
        Superuser = 1,
    }
}
