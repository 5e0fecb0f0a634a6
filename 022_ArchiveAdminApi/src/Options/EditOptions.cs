/*
 * Handles the edit verb for superusers: it parses the id, builds a host from the content root's
 * configuration, confirms the superuser exists, loads it and changes only the fields the user
 * supplied. Thumbprint and name are each optional. A null option leaves that field unchanged,
 * while a value that is supplied but blank or malformed stops the command with exit code 1. All
 * changes are written in one update call at the end, and only when at least one field was set.
 */
using System;
using System.IO;
using Archive.BE.Auth;
using Archive.DAL;
using Archive.DAL.UsersRepository;
using Archive.Logger.Extensions;
using CommandLine;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Archive.AdminApi.Options;

[Verb("edit", HelpText = "Edit entities to Archive.")]
public class EditOptions
{
    [Option('c', "content-root", Required = false, HelpText = "Content root path.")]
    public string OptContentRoot { get; set; }

    [Option('t', "type", Required = false, HelpText = "Type of entity to add.")]
    public string OptEntityType { get; set; }

    [Option("id", Required = false, HelpText = "Entity unique identifier.")]
    public string OptId { get; set; }

    [Option("thumbprint", Required = false, HelpText = "Thumbprint.")]
    public string OptThumbprint { get; set; }

    [Option("name", Required = false, HelpText = "Name.")]
    public string OptName { get; set; }

    [Option('v', "verbose", Required = false, Default = false, HelpText = "Enable logging as set up in configuration file.")]
    public bool OptVerbose { get; set; }

    public static void Act(EditOptions options)
    {
        // The parsing rule is the same as in the other verbs: names match case-insensitively, and
        // a numeric string must map to a defined member.
        if (!Enum.TryParse(options.OptEntityType, ignoreCase: true, out EntityType entityType) || !Enum.IsDefined(entityType))
        {
            Console.Error.WriteLine("Неизвестный тип добавляемого объекта. Доступные типы: superuser.");
            Environment.ExitCode = 1;
            return;
        }

        if (entityType == EntityType.Superuser)
        {
            EditSuperuser(options);
        }
    }

    private static void EditSuperuser(EditOptions options)
    {
        // The id is trimmed before parsing, so " 12 " becomes 12. A null or blank id is rejected
        // before the numeric check, and values such as "abc" or numbers beyond the int range fail
        // TryParse.
        var stringSuperuserId = options.OptId?.Trim();
        if (string.IsNullOrWhiteSpace(stringSuperuserId))
        {
            Console.Error.WriteLine("Идентификатор суперпользователя не может быть пустым.");
            Environment.ExitCode = 1;
            return;
        }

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

        builder.Services.AddDal(builder.Configuration, CertificateRepositoryType.Admin);

        using var host = builder.Build();

        using var scope = host.Services.CreateScope();
        var usersRepository = scope.ServiceProvider.GetRequiredService<IUserRepository>();
        // Existence is checked first so that an unknown id gives a readable error and exit code 1
        // instead of relying on GetSuperuserAsync for a missing row.
        var exists = usersRepository.ExistsSuperuserAsync(superuserId).Result;
        if (!exists)
        {
            Console.Error.WriteLine($"Суперпользователь не найден с идентификатором {superuserId}.");
            Environment.ExitCode = 1;
            return;
        }

        var superuser = usersRepository.GetSuperuserAsync(superuserId).Result;
        var isUpdateRequired = false;
        // The raw option is checked for null, not for blank, so passing --thumbprint with empty
        // text is an error rather than a no-op.
        if (options.OptThumbprint != null)
        {
            var thumbprint = options.OptThumbprint?.Trim()
                .ToLower();
            if (string.IsNullOrWhiteSpace(thumbprint))
            {
                Console.Error.WriteLine("Superuser thumbprint is required when adding superuser.");
                Environment.ExitCode = 1;
                return;
            }
            if (!Superuser.IsValidThumbprint(thumbprint))
            {
                Console.Error.WriteLine("Thumbprint has invalid format: it must be a valid SHA-1 string. Example: \"bf5eb67f30e1cdc1bc6f8c8adf5417c9d2b4780e\".");
                Environment.ExitCode = 1;
                return;
            }

            // This changes only the loaded object. Nothing reaches the database until the update
            // below, so a later failure, such as a blank name, discards this change as well.
            superuser.SetThumbprint(thumbprint);
            isUpdateRequired = true;
        }

        if (options.OptName != null)
        {
            // Unlike the add verb, OptName has no default here, so null means keep the current
            // name.
            var name = options.OptName.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                Console.Error.WriteLine("Name cannot be empty.");
                Environment.ExitCode = 1;
                return;
            }

            superuser.SetName(name);
            isUpdateRequired = true;
        }

        // With neither --thumbprint nor --name, nothing is written and the exit code is left
        // unchanged.
        if (isUpdateRequired)
        {
            usersRepository.UpdateSuperuserAsync(superuser).Wait();
        }
    }

    private enum EntityType
    {
        Superuser = 1,
    }
}
