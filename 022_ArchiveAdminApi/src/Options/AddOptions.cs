/*
 * Handles the add verb: it checks the requested entity type and the superuser's thumbprint and
 * name from the command line, then builds a minimal host from the content root's configuration to
 * reach the data layer. The superuser and a notification describing it are inserted inside one
 * database transaction, so both are saved or neither is. Each argument check that fails writes to
 * standard error, sets the process exit code to 1 and returns before the host is built.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Archive.BE.Auth;
using Archive.DAL;
using Archive.DAL.UsersRepository;
using Archive.Logger.Extensions;
using CommandLine;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Archive.AdminApi.Options;

[Verb("add", HelpText = "Add entities to Archive.")]
public class AddOptions
{
    [Option('c', "content-root", Required = false, HelpText = "Content root path.")]
    public string OptContentRoot { get; set; }

    [Option('t', "type", Required = false, HelpText = "Type of entity to add.")]
    public string OptEntityType { get; set; }

    [Option("thumbprint", Required = false, HelpText = "Thumbprint.")]
    public string OptThumbprint { get; set; }

    [Option("name", Required = false, Default = "superuser", HelpText = "Name.")]
    public string OptName { get; set; }

    [Option('v', "verbose", Required = false, Default = false, HelpText = "Enable logging as set up in configuration file.")]
    public bool OptVerbose { get; set; }

    public static void Act(AddOptions options)
    {
        // TryParse matches names case-insensitively and also accepts numeric strings, so
        // "superuser" and "1" both pass. Values such as "0" or "7" parse to undefined values and
        // are rejected by IsDefined, and a missing option (null) fails TryParse.
        if (!Enum.TryParse(options.OptEntityType, ignoreCase: true, out EntityType entityType) || !Enum.IsDefined(entityType))
        {
            Console.Error.WriteLine("Неизвестный тип добавляемого объекта. Доступные типы: superuser.");
            Environment.ExitCode = 1;
            return;
        }

        if (entityType == EntityType.Superuser)
        {
            AddSuperuser(options);
        }
    }

    private static void AddSuperuser(AddOptions options)
    {
        // The thumbprint is trimmed and lower-cased before it is validated and stored, so the same
        // value given in upper-case hex or with surrounding spaces ends up in one stored form. A
        // null value stays null and is caught by the next check.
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

        // OptName defaults to "superuser", so it is empty only when the user passes blank text
        // explicitly.
        var name = options.OptName.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            Console.Error.WriteLine("Name cannot be empty.");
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

        // Registers the data-access services that the scope resolves below, with the Admin
        // certificate repository type.
        builder.Services.AddDal(builder.Configuration, CertificateRepositoryType.Admin);

        using var host = builder.Build();

        using var scope = host.Services.CreateScope();
        var now = DateTimeOffset.UtcNow;
        var dbContext = scope.ServiceProvider.GetRequiredService<Archive.DAL.Base.ArchiveDbContext>();
        // The explicit transaction spans both writes. If either call throws (wrapped in an
        // AggregateException by Result or Wait), Commit is skipped and disposing the transaction
        // rolls the insert back.
        using var dbTransaction = dbContext.Database.BeginTransaction();
        var usersRepository = scope.ServiceProvider.GetRequiredService<IUserRepository>();
        var createdSuperuserId = usersRepository.AddSuperuserAsync(name, thumbprint).Result;
        var notificationsRepository = scope.ServiceProvider.GetRequiredService<Archive.DAL.INotificationRepository>();
        // useTransaction: false keeps the notification call from handling its own transaction, so
        // the outer one commits both writes. Content is JSON such as
        // {"superuser":{"id":5,"name":"superuser","thumbprint":"..."}}, built from the id just
        // returned.
        notificationsRepository.AddNotificationAsync(new Archive.BE.SuperuserNotificationCreateRequest
        {
            Created = now,
            CreatedSuperuserId = createdSuperuserId,
            Content = JsonSerializer.Serialize(new SuperuserCreatedNotificationContent
            {
                SuperuserInfo = new NewSuperuserInfo
                {
                    Id = createdSuperuserId,
                    Name = name,
                    Thumbprint = thumbprint
                }
            })
        }, useTransaction: false).Wait();
        dbTransaction.Commit();
    }

    /// <summary>
    /// The enum starts at 1, so the default value 0 is not a defined member and fails the IsDefined
    /// check.
    /// </summary>
    private enum EntityType
    {
        Superuser = 1,
    }

    /// <summary>
    /// This type is serialized into the notification's Content, and its JsonPropertyName attributes
    /// fix the lower-case keys of that payload.
    /// </summary>
    public class SuperuserCreatedNotificationContent
    {
        [JsonPropertyName("superuser")]
        public required NewSuperuserInfo SuperuserInfo { get; set; }
    }

    public class NewSuperuserInfo
    {
        [JsonPropertyName("id")]
        public required int Id { get; set; }

        [JsonPropertyName("name")]
        public required string Name { get; set; }

        [JsonPropertyName("thumbprint")]
        public required string Thumbprint { get; set; }
    }
}
