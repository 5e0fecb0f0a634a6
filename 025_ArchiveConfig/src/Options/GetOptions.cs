/*
 * Implements the get verb, which prints configured settings for the installed applications without
 * changing them. Act tests one flag at a time, and the first set flag selects a private reader.
 * Most readers open an application's JSON config with JsonFileEditor, fail when the file is
 * absent, and return a Result that Act prints next to the application name. The license reader
 * falls back to a trial period computed from a program file's creation time. The superuser
 * thumbprint is fetched from the database, using the provider and connection string that
 * CommonUtilities finds in the configs.
 */
using Archive.Common.Utilities.Json;
using Archive.Config.Models;
using CommandLine;

namespace Archive.Config.Options;

[Verb("get", HelpText = "Просмотр установленных настроек.")]
public class GetOptions
{
    [Option("loglevel", HelpText = "Уровень журналирования.")]
    public bool LogLevel { get; set; }
    
    [Option("connection-string", HelpText = "Строка подключения к базе данных " +
                                            "(при установленном флаге \"--ca\" будет показан результат для Архива УЦ).")]
    public bool ConnectionString { get; set; }
    
    [Option("database-provider", HelpText = "Провайдер баз данных.")]
    public bool DatabaseProvider { get; set; }

    [Option("ca", HelpText = "Показывать настройки Архива УЦ, где это возможно.")]
    public bool Ca { get; set; }
    
    [Option("license", HelpText = "Лицензия.")]
    public bool License { get; set; }

    [Option("mime", HelpText = "Пользовательские MIME-типы.")]
    public bool Mime { get; set; }
    
    [Option("log-service", HelpText = "Служба хранения журнала.")]
    public bool LoggingService { get; set; }

    [Option("manticore", HelpText = "Настройки ManticoreSearch.")]
    public bool ManticoreSearch { get; set; }
    
    [Option("superuser", HelpText = "Управление параметрами суперпользователя.")]
    public bool Superuser { get; set; }
    
    [Option("thumbprint", HelpText = "Отпечаток сертификата.")]
    public bool Thumbprint { get; set; }
    
    /// <summary>
    /// Flags are tested in a fixed order: loglevel, log-service, connection-string,
    /// database-provider, license, manticore, mime, then superuser with thumbprint. The first one
    /// set handles the call and returns, so "get --loglevel --mime" prints only log levels, and
    /// --ca only modifies other flags. Branches that print a Result per application leave the exit
    /// code as it was, while the license and thumbprint branches set it to 1 on failure. With no
    /// handling flag, including --ca or --superuser alone, execution falls through to exit code 1.
    /// </summary>
    public static void Act(GetOptions options)
    {
        if (options.LogLevel)
        {
            // Each branch queries the active applications anew. AppModule.All is the filter here,
            // while the mime branch narrows it to AppModule.Api.
            var applications = Applications.GetActive(AppModule.All);
            foreach (var application in applications)
            {
                var valueResult = GetLogLevel(application.ConfigPath);
                Console.WriteLine($"{application.Name}: {valueResult}");
            }
            return;
        }

        if (options.LoggingService)
        {
            var applications = Applications.GetActive(AppModule.All);
            foreach (var application in applications)
            {
                var valueResult = GetLogService(application.ConfigPath);
                Console.WriteLine($"{application.Name}: {valueResult}");
            }
            return;
        }
        
        if (options.ConnectionString)
        {
            var applications = Applications.GetActive(AppModule.All);
            foreach (var application in applications)
            {
                // With --ca the reader switches to the ArchiveCa catalogue connection string;
                // without it the default connection is shown.
                var result = GetConnectionString(application.ConfigPath, options.Ca);
                Console.WriteLine($"{application.Name}: {result}");
            }
            return;
        }
        
        if (options.DatabaseProvider)
        {
            var applications = Applications.GetActive(AppModule.All);
            foreach (var application in applications)
            {
                var databaseProviderResult = GetDatabaseProvider(application.ConfigPath, options.Ca);
                Console.WriteLine($"{application.Name}: {databaseProviderResult}");
            }
            return;
        }
        
        if (options.License)
        {
            var applications = Applications.GetActive(AppModule.All);
            foreach (var application in applications)
            {
                // A failing application writes to stderr and sets exit code 1, but the loop
                // continues. Every application is reported, and a single failure is enough for a
                // nonzero exit.
                var generalLicenseResult = GetLicense(application.ConfigPath);
                
                if (generalLicenseResult.IsFailure)
                {
                    Console.Error.WriteLine(generalLicenseResult.Error);
                    Environment.ExitCode = 1;
                }
                else Console.WriteLine($"--- {application.Name}:\n{generalLicenseResult.Value.Message}");
                
                // Only applications whose Module has the ArchiveCa flag get a second lookup under
                // the ArchiveCa-prefixed license keys, printed under a separate heading.
                if (!application.Module.IsSet(AppModule.ArchiveCa)) continue;
                
                var caLicenseResult = GetLicense(application.ConfigPath, true);
                
                if (caLicenseResult.IsFailure)
                {
                    Console.Error.WriteLine(caLicenseResult.Error);
                    Environment.ExitCode = 1;
                }
                else Console.WriteLine($"--- {application.Name} (Архив УЦ):\n{caLicenseResult.Value.Message}");
            }
            return;
        }
        
        if (options.ManticoreSearch)
        {
            var applications = Applications.GetActive(AppModule.All);
            foreach (var application in applications)
            {
                var valueResult = GetManticoreConfiguration(application.ConfigPath);
                Console.WriteLine($"--- {application.Name}:");
                Console.WriteLine(valueResult);
            }
            return;
        }

        if (options.Mime)
        {
            // MIME headers are listed only for applications active for AppModule.Api.
            var applications = Applications.GetActive(AppModule.Api);
            foreach (var application in applications)
            {
                var mimeResult = GetMime(application.ConfigPath);
                
                Console.WriteLine($"--- {application.Name}:\n{mimeResult}");
            }
            return;
        }
        
        // Both --superuser and --thumbprint must be given.
        if (options.Superuser && options.Thumbprint)
        {
            // Called with no arguments, so both the database provider and the connection string
            // come from the config files.
            var thumbprintResult = GetSuperuserThumbprint();
            
            if (thumbprintResult.IsFailure)
            {
                Console.Error.WriteLine(thumbprintResult.Error);
                Environment.ExitCode = 1;
            }
            else Console.WriteLine(thumbprintResult.Value);
            return;
        }

        // Reached when no earlier branch returned.
        Environment.ExitCode = 1;
    }

    /// <summary>
    /// The three keys are read as they are, possibly null. Checking them is left to
    /// ManticoreSearchConfiguration.Create, whose Result is returned unchanged.
    /// </summary>
    private static Result<ManticoreSearchConfiguration> GetManticoreConfiguration(string configPath)
    {
        if (!File.Exists(configPath))
            return Result.Failure<ManticoreSearchConfiguration>($"Конфигурационный файл не существует: \"" + configPath + "\".");
        
        using var jsonEditor = new JsonFileEditor(configPath);
        var serviceAddress = jsonEditor.GetOrDefault<string>("ManticoreSearch.ServiceAddress");
        var indexName = jsonEditor.GetOrDefault<string>("ManticoreSearch.IndexName");
        var clusterName = jsonEditor.GetOrDefault<string>("ManticoreSearch.ClusterName");
        
        return ManticoreSearchConfiguration.Create(serviceAddress, indexName, clusterName);
    }
    
    /// <summary>
    /// A blank value is not a failure; it yields a success text naming Elasticsearch as the
    /// default. This reader therefore fails only when the file is missing.
    /// </summary>
    private static Result<string> GetLogService(string configPath)
    {
        if (!File.Exists(configPath))
            return Result.Failure<string>($"Конфигурационный файл не существует: \"" + configPath + "\".");
        
        using var jsonEditor = new JsonFileEditor(configPath);
        var logService = jsonEditor.GetOrDefault<string>("General.LoggingService");
        return string.IsNullOrWhiteSpace(logService)
            ? "Не указано. По умолчанию Elasticsearch."
            : logService;
    }
    
    private static Result<string> GetLogLevel(string configPath)
    {
        if (!File.Exists(configPath))
            return Result.Failure<string>($"Конфигурационный файл не существует: \"" + configPath + "\".");
        
        using var jsonEditor = new JsonFileEditor(configPath);
        // The ElasticSearch key wins whenever it yields a non-null string, even an empty one, and
        // only a null from it makes the ManticoreSearch key be read. A blank outcome is reported
        // as the Information default.
        var logLevel = jsonEditor.GetOrDefault<string>("ElasticSearch.LogLevel") ??
                       jsonEditor.GetOrDefault<string>("ManticoreSearch.LogLevel");
        return string.IsNullOrWhiteSpace(logLevel)
            ? "Не указано. По умолчанию Information."
            : logLevel;
    }
    
    /// <summary>
    /// Unlike the log readers, a blank or missing connection string is a failure, under either key.
    /// </summary>
    private static Result<string> GetConnectionString(string configPath, bool ca = false)
    {
        if (!File.Exists(configPath))
            return Result.Failure<string>($"Конфигурационный файл не существует: \"" + configPath + "\".");
        using var jsonEditor = new JsonFileEditor(configPath);
        var connectionString = ca
            ? jsonEditor.GetOrDefault<string>("ArchiveCa.ConnectionStrings.DatabaseCatalogue")
            : jsonEditor.GetOrDefault<string>("ConnectionStrings.DefaultConnection");
        return string.IsNullOrWhiteSpace(connectionString)
            ? Result.Failure<string>("Строка подключения не указана.")
            : connectionString;
    }
    
    /// <summary>
    /// The raw value is returned without being parsed against DatabaseProvider, so any non-blank
    /// text is shown as written. A blank value fails with a message naming the PostgreSql default.
    /// </summary>
    private static Result<string> GetDatabaseProvider(string configPath, bool ca = false)
    {
        if (!File.Exists(configPath))
            return Result.Failure<string>($"Конфигурационный файл не существует: \"" + configPath + "\".");
        using var jsonEditor = new JsonFileEditor(configPath);
        var connectionString = jsonEditor.GetOrDefault<string>("General.DatabaseProvider");
        return string.IsNullOrWhiteSpace(connectionString)
            ? Result.Failure<string>("Провайдер баз данных не указан. По умолчанию PostgreSql.")
            : connectionString;
    }

    /// <summary>
    /// With ca set, both keys gain the ArchiveCa. prefix. When serial and organization are both
    /// non-blank, they are wrapped in a License as they are. If either is blank, the trial state is
    /// derived from the application directory instead, and the result is a License holding only a
    /// message saying when the trial ends or that it has ended.
    /// </summary>
    private static Result<License> GetLicense(string configPath, bool ca = false)
    {
        if (!File.Exists(configPath))
            return Result.Failure<License>($"Конфигурационный файл не существует: \"" + configPath + "\".");
        var serialPath = ca ?
            "ArchiveCa.LicenseConfiguration.Serial" :
            "LicenseConfiguration.Serial";
        var organizationPath = ca ?
            "ArchiveCa.LicenseConfiguration.Organization" :
            "LicenseConfiguration.Organization";
        using var jsonEditor = new JsonFileEditor(configPath);
        var serial = jsonEditor.GetOrDefault<string>(serialPath);
        var organization = jsonEditor.GetOrDefault<string>(organizationPath);
        
        if (string.IsNullOrWhiteSpace(serial) || string.IsNullOrWhiteSpace(organization))
        {
            // The config file's directory is taken as the application directory. A path with no
            // directory part, such as a bare file name, gives an empty value and therefore a
            // failure.
            var applicationPath = Path.GetDirectoryName(configPath);
            if (string.IsNullOrWhiteSpace(applicationPath))
                return Result.Failure<License>($"Ошибка получения доступа к директории " + configPath + ".");
            var expiration = GetTrialLicenseExpirationDate(applicationPath);
            if (expiration.IsFailure)
                return Result.Failure<License>(expiration.Error);
            if (CheckTrialLicenseExpirationDate(expiration.Value))
                return new License($"Пробная лицензия до {expiration.Value}.");
            return new License("Пробная лицензия истекла.");
        }
        return new License(serial, organization);
    }

    /// <summary>
    /// The trial ends three months after the local creation time of Archive.BE.dll in that
    /// directory, and a missing file fails as an integrity error. AddMonths keeps the time of day
    /// and clamps the day, so a file created on day 31 of a month whose third following month has
    /// 30 days expires on day 30.
    /// </summary>
    private static Result<DateTime> GetTrialLicenseExpirationDate(string applicationPath)
    {
        if (!Directory.Exists(applicationPath))
            return Result.Failure<DateTime>($"Директория не существует: " + applicationPath + ".");
        var dllPath = Path.Combine(applicationPath, "Archive.BE.dll");
        if (!File.Exists(dllPath))
            return Result.Failure<DateTime>($"Нарушена целостность программы.");
        return File
            .GetCreationTime(dllPath)
            .AddMonths(3);
    }
    
    /// <summary>
    /// Both sides are local times, and the comparison is strict, so at the exact expiry instant the
    /// trial already counts as ended.
    /// </summary>
    private static bool CheckTrialLicenseExpirationDate(DateTime expires)
        => expires > DateTime.Now;
    
    private static Result<string> GetMime(string configPath)
    {
        if (!File.Exists(configPath))
            return Result.Failure<string>($"Конфигурационный файл не существует: \"" + configPath + "\".");
        using var jsonEditor = new JsonFileEditor(configPath);
        // An absent Mime.Headers section is a failure, while an empty dictionary succeeds with an
        // empty string. Entries are joined as "key: value" lines, so {"a": "x", "b": "y"} prints
        // as two lines, a: x and b: y.
        var mimeHeadersFromFile = jsonEditor.GetOrDefault<Dictionary<string, string>>("Mime.Headers");
        if (mimeHeadersFromFile is null)
            return Result.Failure<string>($"Установленные MIME-типы отсутствуют.");
        return string.Join('\n', mimeHeadersFromFile.Select(x => x.Key + ": " + x.Value));
    }
    
    /// <summary>
    /// Explicit raw arguments take precedence over the config files. The provider is resolved
    /// first, because both the connection string parse and the repository factory need it. Provider
    /// and connection string failures are prefixed with what could not be obtained, while a
    /// repository factory failure passes through as is.
    /// </summary>
    private static Result<string> GetSuperuserThumbprint(
        string? databaseProviderRaw = null,
        string? connectionStringRaw = null)
    {
        var dpResult = !string.IsNullOrWhiteSpace(databaseProviderRaw)
            ? CommonUtilities.StringToDatabaseProvider(databaseProviderRaw)
            : CommonUtilities.GetDatabaseProvider();
        if (dpResult.IsFailure)
            return Result.Failure<string>("Не удалось получить провайдер баз данных. Подробности: " + dpResult.Error);
        
        var csResult = !string.IsNullOrWhiteSpace(connectionStringRaw)
            ? ConnectionStringFactory.Get(connectionStringRaw, dpResult.Value)
            : CommonUtilities.GetConnectionString(dpResult.Value);
        if (csResult.IsFailure)
            return Result.Failure<string>("Не удалось получить строку подключения. Подробности: " + csResult.Error);
        
        var getRepositoryResult = DatabaseCommandRepositoryFactory.Get(csResult.Value, dpResult.Value);
        if (getRepositoryResult.IsFailure)
            return Result.Failure<string>(getRepositoryResult.Error);
        // The repository is disposed when the method returns, after GetSuperuserThumbprint has
        // produced its Result.
        using var repository = getRepositoryResult.Value;
        
        return repository.GetSuperuserThumbprint();
    }
}
