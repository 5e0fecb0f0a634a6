/*
 * Handles the add verb. The options bind an object type, a superuser thumbprint and a connection
 * string, and Act accepts only a type that names an ObjectType member. It then opens the config
 * file of each application active for AppModule.All before dispatching on that type.
 */
using Archive.Config.Models;
using Archive.Common.Utilities.Json;
using CommandLine;

namespace Archive.Config.Options;

[Verb("add", HelpText = "Создание сущностей Архива.")]
public class AddOptions
{
    [Option('t', "type", HelpText = "Тип добавляемого объекта.")]
    public string? ObjectToAdd { get; set; }

    [Option("thumbprint", HelpText = "Отпечаток сертификата суперпользователя.")]
    public string? SuperuserThumbprint { get; set; }

    [Option("connection-string", HelpText = "Строка подключения к базе данных.")]
    public string? ConnectionString { get; set; }
    
    public static void Act(AddOptions options)
    {
        // Parsing ignores case, and a null type fails. An unknown type prints the available types
        // to stderr and exits with code 1; otherwise the exit code ends as 0.
        if (!Enum.TryParse<ObjectType>(options.ObjectToAdd, true, out var type))
        {
            Console.Error.WriteLine("Неизвестный тип добавляемого объекта. Доступные типы: superuser.");
            Environment.ExitCode = 1;
            return;
        }

        var applications = Applications.GetActive(AppModule.All);
        foreach (var application in applications)
            using (var jsonEditor = new JsonFileEditor(application.ConfigPath))
            {
                jsonEditor.GetOrDefault<string>("ConnectionStrings.DefaultConnection");
            }

        if (type == ObjectType.Superuser)
            AddSuperuser();
        Environment.ExitCode = 0;
    }

    public static void AddSuperuser()
    {
    }
}
