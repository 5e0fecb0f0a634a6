/*
 * Implements the set verb, which edits the JSON settings files of the installed applications or
 * registers a superuser thumbprint through a database repository. Act checks the options in a
 * fixed order: license, MIME, logging service, ManticoreSearch, superuser, log level, database
 * provider and connection string. It runs only the first group present and then returns, so
 * combining groups has no cumulative effect. Each branch validates its input, picks target files
 * through Applications.GetActive and hands them to a private helper returning a Result. Failures
 * are reported on standard error with Environment.ExitCode set to 1.
 */
using Archive.Config.Models;
using CommandLine;
using Microsoft.Extensions.Logging;
using Archive.Common.Utilities.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Archive.Config.Extensions;

namespace Archive.Config.Options
{
    /// <summary>
    /// The CommandLine parser binds the set verb to this class; every option is optional at parse
    /// time, and the combinations each group needs are checked inside Act.
    /// </summary>
    [Verb("set", HelpText = "Установка параметров ValdeTra Архив.")]
    public class SetOptions
    {
        [Option("loglevel", Required = false, HelpText = "Уровень журналирования.")]
        public string? LogLevel { get; set; }

        [Option("license", HelpText = "Параметры лицензии.")]
        public bool License { get; set; }

        [Option("serial", HelpText = "Серийный номер лицензии.")]
        public string? Serial { get; set; }

        [Option("org", HelpText = "Имя организации.")]
        public string? Organization { get; set; }

        /// <summary>
        /// With --connection-string it redirects the write to the ArchiveCa catalogue key of
        /// applications flagged ArchiveCa.
        /// </summary>
        [Option("ca", HelpText = "Применить настройки к подсистеме Архив УЦ, где это возможно.")]
        public bool Ca { get; set; }

        /// <summary>
        /// Used by the superuser branch to reach the database, and otherwise written into the
        /// settings files.
        /// </summary>
        [Option("connection-string", HelpText = "Строка подключения к базе данных.")]
        public string? ConnectionString { get; set; }

        /// <summary>
        /// Serves two branches: with --superuser it selects the database to connect to, otherwise
        /// it is written to settings as the provider name.
        /// </summary>
        [Option("database-provider", HelpText = "Провайдер баз данных.")]
        public string? DatabaseProvider { get; set; }

        [Option("mime", HelpText = "Настройки дополнительных MIME-типов.")]
        public bool Mime { get; set; }

        [Option("type", HelpText = "Имя MIME-типа.")]
        public string? MimeType { get; set; }

        /// <summary>
        /// Expected as a hex string; AddMimeType stores it in upper-case form as the dictionary
        /// key.
        /// </summary>
        [Option("header", HelpText = "Заголовок файла для соответствующего MIME-типа.")]
        public string? MimeHeader { get; set; }

        [Option("log-service", HelpText = "Служба хранения журналов.")]
        public string? LoggingService { get; set; }

        [Option("delay", HelpText = "Установка задержки RabbitMQ.")]
        public long? DelayMs { get; set; }

        [Option("manticore", HelpText = "Установка параметров ManticoreSearch.")]
        public bool ManticoreSearch { get; set; }

        /// <summary>
        /// Together with --cluster and --index it is handed to ManticoreSearchConfiguration.Create,
        /// and only the values that result reports as present are written.
        /// </summary>
        [Option("url", HelpText = "Установка адреса службы. Применимо к ManticoreSearch и Elasticsearch.")]
        public string? ServiceAddress { get; set; }

        [Option("cluster", HelpText = "Имя кластера. Применимо к ManticoreSearch.")]
        public string? ClusterName { get; set; }

        [Option("index", HelpText = "Имя индекса. Применимо к ManticoreSearch.")]
        public string? IndexName { get; set; }

        [Option("superuser", HelpText = "Управление параметрами суперпользователя.")]
        public bool Superuser { get; set; }

        /// <summary>
        /// Takes precedence over --certificate when both are given.
        /// </summary>
        [Option("thumbprint", HelpText = "Отпечаток сертификата.")]
        public string? Thumbprint { get; set; }

        /// <summary>
        /// Read only when --thumbprint is blank; the thumbprint is then extracted from the
        /// certificate with X509Certificate2.
        /// </summary>
        [Option("certificate", HelpText = "Файл сертификата.")]
        public string? CertificatePath { get; set; }

        /// <summary>
        /// Each branch ends with return, so the final error is reached only when no group was
        /// selected; modifier options such as --ca or --serial alone do not select a branch.
        /// </summary>
        public static void Act(SetOptions options)
        {
            // Лицензирование
            if (options.License)
            {
                // Serial must be non-blank, but Organization is only checked for null, so an empty
                // organization passes here and is left to the License object to judge.
                if (string.IsNullOrWhiteSpace(options.Serial) ||  options.Organization == null)
                {
                    Environment.ExitCode = 1;
                    Console.Error.WriteLine("Ошибка. Для установки лицензии необходимы серийный номер и имя компании. Пример:");
                    Console.Error.WriteLine("Archive.Config set --license --serial <serial> --org <org>");
                    return;
                }

                // The License object decides validity and the module it covers; that module drives
                // both the target applications and the JSON section chosen in SetLicense.
                var license = new License(options.Serial, options.Organization);

                if (!license.IsValid)
                {
                    Environment.ExitCode = 1;
                    Console.Error.WriteLine(license.Message);
                    return;
                }

                // GetActive receives the license's module, so for an ArchiveCa license the
                // candidates are admin-api, client-api and consumer.
                var res = SetLicense(license, Applications.GetActive(license.Module).Select(x => x.ConfigPath), license.Module == AppModule.ArchiveCa);

                if (res.IsFailure)
                {
                    Environment.ExitCode = 1;
                    Console.Error.WriteLine(res.Error);
                }
                Console.WriteLine(license.Message);
                Console.WriteLine("Лицензия установлена на следующие программы:");

                // GetActive is evaluated a second time with the same module to list the affected
                // program names.
                foreach (var update in Applications.GetActive(license.Module))
                {
                    Console.WriteLine(update.Name);
                }

                return;
            }

            // Пользовательские MIME-типы.
            if (options.Mime)
            {
                // Both a type and a header are required; either one alone is rejected here.
                if (string.IsNullOrWhiteSpace(options.MimeHeader) || string.IsNullOrWhiteSpace(options.MimeType))
                {
                    Environment.ExitCode = 1;
                    Console.Error.WriteLine("Ошибка. Недостаточно параметров. Пример:");
                    Console.Error.WriteLine("Archive.Config set --mime --type application/zip --header 504b0304");
                    return;
                }

                // MIME types go only to the API applications, admin-api and client-api, because
                // includeFrontend stays false. A failure for one application is reported without
                // stopping the others.
                foreach (var update in Applications.GetActive(AppModule.Api))
                {
                    var res = AddMimeType(options.MimeType, options.MimeHeader, update.ConfigPath);

                    if (res.IsFailure)
                    {
                        Environment.ExitCode = 1;
                        Console.Error.WriteLine(res.Error);
                    }
                    else
                    {
                        Console.WriteLine(update.Name + ": тип успешно добавлен");
                    }
                }
                return;
            }

            // Установка службы журналирования.
            if (!string.IsNullOrWhiteSpace(options.LoggingService))
            {
                // GetActive() uses its AppModule.All default; the same call supplies the targets
                // for the ManticoreSearch, log level and database provider branches.
                var res = SetLoggingService(options.LoggingService, Applications.GetActive().Select(x => x.ConfigPath));

                if (res.IsFailure)
                {
                    Environment.ExitCode = 1;
                    Console.Error.WriteLine(res.Error);
                }
                return;
            }

            // Установка параметров ManticoreSearch.
            if (options.ManticoreSearch)
            {
                // Address, index and cluster are validated inside Create, and a failure stops here
                // before any file is opened.
                var config = ManticoreSearchConfiguration.Create(
                    options.ServiceAddress, options.IndexName, options.ClusterName);

                if (config.IsFailure)
                {
                    Console.Error.WriteLine(config.Error);
                    Environment.ExitCode = 1;
                    return;
                }

                var res = SetManticoreConfiguration(config, Applications.GetActive().Select(x => x.ConfigPath));

                if (res.IsFailure)
                {
                    Console.Error.WriteLine(res.Error);
                    Environment.ExitCode = 1;
                }
                return;
            }

            if (options.Superuser)
            {
                if (string.IsNullOrWhiteSpace(options.Thumbprint) && string.IsNullOrWhiteSpace(options.CertificatePath))
                {
                    Console.Error.WriteLine("Ошибка. Не указаты настраиваемые параметры. Примеры:");
                    Console.Error.WriteLine("Archive.Config set --superuser --thumbprint <thumbprint> --database-provider oracle");
                    Console.Error.WriteLine("Archive.Config set --superuser --certificate <certificate.cer> --database-provider postgresql");
                    Environment.ExitCode = 1;
                    return;
                }

                string thumbprint;

                if (!string.IsNullOrWhiteSpace(options.Thumbprint))
                {
                    thumbprint = options.Thumbprint;
                }
                else
                {
                    // Reaching here means Thumbprint is blank, so the check above guarantees
                    // CertificatePath is non-blank.
                    var thumbprintRes = ExtractThumbprint(options.CertificatePath);
                    if (thumbprintRes.IsFailure)
                    {
                        Console.Error.WriteLine(thumbprintRes.Error);
                        Environment.ExitCode = 1;
                        return;
                    }
                    thumbprint = thumbprintRes.Value;
                }

                // This branch requires an explicit provider, while the connection string may be
                // omitted and is then looked up from configuration by the helper.
                if (string.IsNullOrWhiteSpace(options.DatabaseProvider))
                {
                    Console.Error.WriteLine("Не передано значение провайдера баз данных. Возможные значения: PostgreSql, Oracle.");
                    Environment.ExitCode = 1;
                    return;
                }

                // Typed thumbprints and those taken from a certificate are both validated and
                // lower-cased inside the helper, so upper-case input is accepted.
                var res = SetSuperuserThumbprint(thumbprint, options.DatabaseProvider, options.ConnectionString);

                if (res.IsFailure)
                {
                    Console.Error.WriteLine(res.Error);
                    Environment.ExitCode = 1;
                    return;
                }

                Console.WriteLine("Значение успешно изменено.");
                return;
            }

            // Reached only when none of the earlier groups matched, so --loglevel has no effect
            // alongside, for example, --superuser.
            if (!string.IsNullOrWhiteSpace(options.LogLevel))
            {
                var res = SetLogLevel(options.LogLevel, Applications.GetActive().Select(x => x.ConfigPath));

                if (res.IsFailure)
                {
                    Environment.ExitCode = 1;
                    Console.Error.WriteLine(res.Error);
                }
                return;
            }

            // Checked before --connection-string, so supplying both writes only the provider.
            if (!string.IsNullOrWhiteSpace(options.DatabaseProvider))
            {
                var res = SetDatabaseProvider(options.DatabaseProvider, Applications.GetActive().Select(x => x.ConfigPath), options.Ca);

                if (res.IsFailure)
                {
                    Console.Error.WriteLine(res.Error);
                    Environment.ExitCode = 1;
                    return;
                }
                return;
            }

            if (!string.IsNullOrWhiteSpace(options.ConnectionString))
            {
                // Passes Application objects instead of paths because SetConnectionString needs
                // each application's Module flags when --ca is given.
                var res = SetConnectionString(options.ConnectionString, Applications.GetActive(), options.Ca);

                if (res.IsFailure)
                {
                    Environment.ExitCode = 1;
                    Console.Error.WriteLine(res.Error);
                }
                return;
            }

            Console.Error.WriteLine("Ошибка. Не указаны опции. Выполните \"Archive.Config set --help\" для справки.");
            Environment.ExitCode = 1;
        }

        /// <summary>
        /// Normalises the name case-insensitively to its canonical spelling: " ORACLE " trims and
        /// lower-cases to "oracle" and is written as "Oracle". Any other value fails before a file
        /// is touched.
        /// </summary>
        private static Result SetDatabaseProvider(string providerRaw, IEnumerable<string> configPaths, bool ca = false)
        {
            if (string.IsNullOrWhiteSpace(providerRaw))
            {
                return Result.Failure("Ошибка. Не передано имя провайдера баз данных.");
            }

            var provider = providerRaw.Trim().ToLower();

            switch (provider)
            {
                case "postgresql":
                    provider = "PostgreSql";
                    break;
                case "oracle":
                    provider = "Oracle";
                    break;
                default:
                    return Result.Failure($"Ошибка. Недопустимое значение провайдера баз данных: {providerRaw}. Возможные значения: PostgreSql, Oracle.");
            }

            // Files are edited one by one; a missing file stops the loop with a failure, and files
            // processed earlier keep their new value.
            foreach (var path in configPaths)
            {
                if (!File.Exists(path))
                {
                    return Result.Failure($"Ошибка. Не удаётся найти конфигурационный файл \"{path}\".");
                }
                // The using declaration disposes the editor at the end of each iteration, before
                // the next file is opened.
                using var editor = new JsonFileEditor(path);
                editor.Set("General.DatabaseProvider", provider);
            }

            return Result.Success();
        }

        /// <summary>
        /// Normalises and validates the thumbprint, then resolves the provider and connection
        /// string from the arguments, or from CommonUtilities when they are blank. It then opens a
        /// repository and registers the thumbprint unless it is already present. Each stage returns
        /// a failure with its own message and skips all later stages.
        /// </summary>
        private static Result SetSuperuserThumbprint(string thumbprintRaw, string? databaseProviderRaw = null, 
            string? connectionStringRaw = null)
        {
            if (string.IsNullOrWhiteSpace(thumbprintRaw))
            {
                return Result.Failure("Ошибка. Не передан отпечаток.");
            }

            // Lower-casing makes certificate thumbprints, which X509Certificate2 reports in upper
            // case, and typed ones compare equal in the existence check.
            var thumbprint = thumbprintRaw.Trim().ToLower();

            // A SHA-1 digest is 20 bytes, so its hex form is 40 characters; a 40-character
            // thumbprint taken from a certificate therefore passes once lower-cased.
            if (!IsValidThumbprint(thumbprint))
            {
                return Result.Failure("Ошибка. Неправильный формат отпечатка. Ожидается hex-строка с SHA-1 отпечатком.");
            }

            // Blank provider text falls back to the configured provider; otherwise the text is
            // parsed by StringToDatabaseProvider.
            var databaseProviderResult = string.IsNullOrWhiteSpace(databaseProviderRaw) 
                ? CommonUtilities.GetDatabaseProvider() 
                : CommonUtilities.StringToDatabaseProvider(databaseProviderRaw);

            if (databaseProviderResult.IsFailure)
            {
                return Result.Failure($"Не удалось получить провайдер баз данных. Подробности: {databaseProviderResult.Error}");
            }

            // The connection string follows the resolved provider: an explicit one is parsed by
            // ConnectionStringFactory for that provider, and a missing one is read for it from
            // configuration.
            var connectionStringResult = string.IsNullOrWhiteSpace(connectionStringRaw) 
                ? CommonUtilities.GetConnectionString(databaseProviderResult.Value) 
                : ConnectionStringFactory.Get(connectionStringRaw, databaseProviderResult.Value);

            if (connectionStringResult.IsFailure)
            {
                return Result.Failure($"Не удалось получить строку подключения. Подробности: {connectionStringResult.Error}");
            }

            var repoResult = DatabaseCommandRepositoryFactory.Get(connectionStringResult.Value, databaseProviderResult.Value);

            if (repoResult.IsFailure)
            {
                return Result.Failure(repoResult.Error);
            }

            using (var repo = repoResult.Value)
            {
                var existsResult = repo.ExistsThumbprint(thumbprint);

                if (existsResult.IsFailure)
                {
                    return Result.Failure(existsResult.Error);
                }

                // An already registered thumbprint is rejected, so running the command twice with
                // the same certificate fails the second time instead of adding a duplicate.
                if (existsResult.Value)
                {
                    return Result.Failure("Отпечаток уже зарегистрирован в системе.");
                }

                return repo.SetSuperuserThumbprint(thumbprint);
            }
        }

        /// <summary>
        /// Called only with a non-blank path; the file must exist and be loadable as a certificate.
        /// </summary>
        private static Result<string> ExtractThumbprint(string certificatePath)
        {
            if (!File.Exists(certificatePath))
            {
                return Result.Failure<string>($"Ошибка. Не удаётся найти файл \"{certificatePath}\".");
            }

            X509Certificate2 cert;
            try
            {
                // Only CryptographicException, raised for unreadable or non-certificate content,
                // becomes a failure; other exceptions from loading propagate to the caller.
                cert = new X509Certificate2(certificatePath);
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                return Result.Failure<string>($"Ошибка чтения сертификата. Подробнее: {ex.Message}");
            }

            // X509Certificate2.Thumbprint is the upper-case hex SHA-1 hash of the certificate,
            // returned through the implicit conversion to Result<string>.
            return cert.Thumbprint;
        }
        
        /// <summary>
        /// Accepts exactly 40 ASCII letters or digits.
        /// </summary>
        private static bool IsValidThumbprint(string input) =>
            !string.IsNullOrWhiteSpace(input) && Regex.IsMatch(input, @"^[a-zA-Z0-9]{40}$");

        /// <summary>
        /// Every value in the configuration is optional: only those with HasValue are written, so
        /// omitted options leave the existing settings in each file unchanged.
        /// </summary>
        private static Result SetManticoreConfiguration(ManticoreSearchConfiguration configuration, IEnumerable<string> configPaths)
        {
            foreach (var path in configPaths)
            {
                if (!File.Exists(path))
                {
                    return Result.Failure($"Ошибка. Не удаётся найти конфигурационный файл \"{path}\".");
                }

                using var editor = new JsonFileEditor(path);

                if (configuration.ServiceAddress.HasValue)
                {
                    editor.Set("ManticoreSearch.ServiceAddress", configuration.ServiceAddress.Value.ToString());
                }

                if (configuration.IndexName.HasValue)
                {
                    editor.Set("ManticoreSearch.IndexName", configuration.IndexName.Value);
                }

                if (configuration.ClusterName.HasValue)
                {
                    editor.Set("ManticoreSearch.ClusterName", configuration.ClusterName.Value);
                }
            }

            return Result.Success();
        }

        /// <summary>
        /// Accepts the service name in any case, so "ELASTICSEARCH" becomes "Elasticsearch"; the
        /// input is non-null because Act calls this only for a non-blank option.
        /// </summary>
        private static Result SetLoggingService(string loggingServiceRaw, IEnumerable<string> configPaths)
        {
            var loggingService = loggingServiceRaw.Trim().ToLower();
            string service;

            switch (loggingService)
            {
                case "manticoresearch":
                    service = "ManticoreSearch";
                    break;
                case "elasticsearch":
                    service = "Elasticsearch";
                    break;
                default:
                    return Result.Failure($"Ошибка. Неизвестная служба хранения журналов: {loggingServiceRaw}. " +
                                           $"Доступные службы: Elasticsearch, ManticoreSearch");
            }

            foreach (var path in configPaths)
            {
                if (!File.Exists(path))
                {
                    return Result.Failure($"Ошибка. Не удаётся найти конфигурационный файл \"{path}\".");
                }

                using var editor = new JsonFileEditor(path);
                editor.Set("General.LoggingService", service);
            }

            return Result.Success();
        }
        /// <summary>
        /// Enum.TryParse with ignoreCase accepts any LogLevel name in any case and also numeric
        /// strings, so "warning" and "3" both yield Warning.
        /// </summary>
        private static Result SetLogLevel(string logLevelString, IEnumerable<string> configPaths)
        {
            var success = Enum.TryParse<LogLevel>(logLevelString, true, out var logLevel);

            if (!success)
            {
                return Result.Failure($"Ошибка. Неправильное значение уровня ведения журналов: \"{logLevelString}\". " +
                       $"Возможные значения: Debug, Information, Warning, Error.");
            }

            foreach (var path in configPaths)
            {
                if (!File.Exists(path))
                {
                    return Result.Failure($"Ошибка. Не удаётся найти конфигурационный файл \"{path}\".");
                }

                using var editor = new JsonFileEditor(path);

                // The same level goes into both the ElasticSearch and ManticoreSearch sections
                // regardless of which logging service is selected, written as the enum name such
                // as "Warning".
                editor.Set("ElasticSearch.LogLevel", logLevel.ToString());
                editor.Set("ManticoreSearch.LogLevel", logLevel.ToString());
            }
            return Result.Success();
        }

        /// <summary>
        /// The section depends only on license.Module: an ArchiveCa license is written under
        /// ArchiveCa.LicenseConfiguration, any other under top-level LicenseConfiguration.
        /// </summary>
        private static Result SetLicense(License license, IEnumerable<string> configPaths, bool ca = false)
        {
            foreach (var path in configPaths)
            {
                if (!File.Exists(path))
                {
                    return Result.Failure($"Ошибка. Не удаётся найти конфигурационный файл \"{path}\".");
                }

                using var editor = new JsonFileEditor(path);

                if (license.Module == AppModule.ArchiveCa)
                {
                    editor.Set("ArchiveCa.LicenseConfiguration.Serial", license.Serial);
                    editor.Set("ArchiveCa.LicenseConfiguration.Organization", license.Organization);
                    // continue skips the top-level keys, so an ArchiveCa license never overwrites
                    // the main license of the same file.
                    continue;
                }

                editor.Set("LicenseConfiguration.Serial", license.Serial);
                editor.Set("LicenseConfiguration.Organization", license.Organization);
            }

            return Result.Success();
        }

        /// <summary>
        /// DbConnectionStringBuilder only checks key=value syntax and throws ArgumentException on
        /// malformed text such as an unterminated quote. The original string, not a rebuilt one, is
        /// what gets written.
        /// </summary>
        private static Result SetConnectionString(string connectionString, IEnumerable<Application> applications, bool ca = false)
        {
            var connectionStringBuilder = new System.Data.Common.DbConnectionStringBuilder();

            try
            {
                connectionStringBuilder.ConnectionString = connectionString;
            }
            catch (ArgumentException)
            {
                return Result.Failure("Ошибка. Неправильный формат строки подключения.");
            }

            foreach (var update in applications)
            {
                // The existence check precedes the --ca filter, so a missing file aborts even for
                // an application that --ca would skip.
                if (!File.Exists(update.ConfigPath))
                {
                    return Result.Failure($"Ошибка. Не удаётся найти конфигурационный файл \"{update.ConfigPath}\".");
                }

                using var editor = new JsonFileEditor(update.ConfigPath);

                // With --ca, applications lacking the ArchiveCa flag are skipped and none receives
                // DefaultConnection. For example, admin-api, client-api and consumer get the
                // catalogue key, while signature-updater, flagged only Updater, is left alone.
                // Without --ca every application gets DefaultConnection.
                if (ca)
                {
                    if (update.Module.IsSet(AppModule.ArchiveCa))
                    {
                        editor.Set("ArchiveCa.ConnectionStrings.DatabaseCatalogue", connectionString);
                    }
                    continue;
                }
                editor.Set("ConnectionStrings.DefaultConnection", connectionString);
            }
            return Result.Success();
        }

        /// <summary>
        /// Adds or replaces one header-to-type entry in a single file; the dictionary is keyed by
        /// header, so each header maps to exactly one type while one type may have many headers.
        /// </summary>
        private static Result AddMimeType(string mimeTypeRaw, string mimeHeaderRaw, string configPath)
        {
            if (!File.Exists(configPath))
            {
                return Result.Failure<string>($"Ошибка. Не удаётся найти конфигурационный файл \"{configPath}\".");
            }

            string normalizedHeader;
            try
            {
                // Round-tripping through bytes validates and normalises the header: "504b0304"
                // becomes bytes 50 4B 03 04 and then "504B0304". Odd-length or non-hex input,
                // including surrounding spaces, throws FormatException.
                normalizedHeader = Convert.ToHexString(Convert.FromHexString(mimeHeaderRaw));
            }
            catch (FormatException)
            {
                return Result.Failure($"Ошибка. MIME-заголовок должен быть hex-строкой: {mimeHeaderRaw}.");
            }

            // Types are stored lower-cased, which UnsetMimeType relies on when matching.
            var mimeType = mimeTypeRaw.Trim().ToLower();

            using var jsonFileEditor = new JsonFileEditor(configPath);
            // The section is seeded before it is read, and the read result is then treated as
            // non-null on that basis.
            jsonFileEditor.EnsureExists("Mime.Headers", new Dictionary<string, string>());
            var mimeHeaders = jsonFileEditor.GetOrDefault<Dictionary<string, string>>("Mime.Headers")!;
            mimeHeaders.AddOrReplace(normalizedHeader, mimeType);
            // The whole dictionary is written back, replacing the previous Mime.Headers value.
            jsonFileEditor.Set("Mime.Headers", mimeHeaders);

            return Result.Success();
        }
    }
}
