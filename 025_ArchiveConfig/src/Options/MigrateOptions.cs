/*
 * The "migrate" verb checks its command-line options and then does one of two things: it applies
 * database schema migrations through the DbMigrator library, or it creates a ManticoreSearch
 * index. Act checks the flags in order, so --database wins and --manticore is only looked at when
 * --database is absent. For databases, raw strings are parsed into a deploy mode, a provider and,
 * with --ca, a target type. These pick a migration package file in the executable's directory, and
 * Migrate builds a connection string and a provider routine around it. Every validation or
 * migration failure writes to standard error, sets Environment.ExitCode to 1 and returns instead
 * of throwing.
 */
using System;
using System.IO;
using Archive.Config.Models;
using CommandLine;
using NortaVio.DbMigrator;
using NortaVio.DbMigrator.Oracle;

namespace Archive.Config.Options;

[Verb("migrate", HelpText = "Управление миграциями.")]
internal class MigrateOptions
{
    /// <summary>
    /// Package file names are combined with the application base directory, not the current working
    /// directory, so the migration DLLs must sit beside the executable.
    /// </summary>
    private static readonly string s_contentRoot = AppDomain.CurrentDomain.BaseDirectory;

    [Option("manticore", HelpText = "Миграция ManticoreSearch.")]
    public bool ManticoreSearch { get; set; }

    [Option("url", HelpText = "Адрес службы.")]
    public string? HostNameRaw { get; set; }

    [Option("index", HelpText = "Имя индекса.")]
    public string? IndexNameRaw { get; set; }

    [Option("database", HelpText = "Миграция базы данных.")]
    public bool Database { get; set; }

    [Option("ca", HelpText = "Управление Архив УЦ.")]
    public bool Ca { get; set; }

    [Option("type", HelpText = "Тип базы данных Архив УЦ. Доступные типы: catalogue, storage.")]
    public string? TargetType { get; set; }

    [Option("connection-string", HelpText = "Строка подключения к базе данных.")]
    public string? ConnectionStringRaw { get; set; }

    [Option("target", HelpText = "Целевая база данных или пользователь.")]
    public string? TargetRaw { get; set; }

    [Option("mode", HelpText = "Режим миграции. Доступные режимы: create, use, upgrade.")]
    public string? DeployModeRaw { get; set; }

    [Option("database-provider", HelpText = "Провайдер баз данных. Доступные значения: PostgreSql, Oracle.")]
    public string? DatabaseProviderRaw { get; set; }

    [Option("repair", HelpText = "Пересчитать значения хэш-сумм в указанной базе данных. Миграция в этом случае проведена не будет.")]
    public bool Repair { get; set; }

    /// <summary>
    /// The value is assigned to the routine's CommandTimeout in Migrate. When the option is
    /// omitted, Act passes 0.
    /// </summary>
    [Option("command-timeout", HelpText = "Таймаут выполнения миграции в секундах. Значение по умолчанию: 0.")]
    public int? ConnectionTimeoutRaw { get; set; }

    /// <summary>
    /// When null, Migrate calls Deploy. When set, it calls DeployVersion with this number.
    /// </summary>
    [Option("deploy-version", HelpText = "Версия схемы базы данных, до которой прозводить миграцию. По умолчанию миграция проводится всегда до последней версии схемы.")]
    public int? DeployVersionRaw { get; set; }

    /// <summary>
    /// Runs the verb. Each required option is checked before the first value that depends on it is
    /// parsed, and it stops at the first problem. Success is reported only through the console
    /// message, with the exit code left unchanged.
    /// </summary>
    public static void Act(MigrateOptions options)
    {
        // If both --database and --manticore are passed, only the database migration runs and the
        // manticore options are ignored.
        if (options.Database)
        {
            if (string.IsNullOrWhiteSpace(options.ConnectionStringRaw))
            {
                Environment.ExitCode = 1;
                Console.Error.WriteLine("Не указана строка подключения.");

                return;
            }

            // The mode and provider are required even with --repair, although the repair path
            // never uses the deploy mode.
            if (string.IsNullOrWhiteSpace(options.DeployModeRaw))
            {
                Environment.ExitCode = 1;
                Console.Error.WriteLine("Не указан режим миграции. Доступные значения: create, use, upgrade.");

                return;
            }

            var deploymentModeResult = StringToDeployMode(options.DeployModeRaw);
            if (deploymentModeResult.IsFailure)
            {
                Environment.ExitCode = 1;
                Console.Error.WriteLine(deploymentModeResult.Error);

                return;
            }

            var deployMode = deploymentModeResult.Value;

            if (string.IsNullOrWhiteSpace(options.DatabaseProviderRaw))
            {
                Environment.ExitCode = 1;
                Console.Error.WriteLine("Не указан провайдер баз данных. Доступные значения: PostgreSql, Oracle.");

                return;
            }

            var databaseProviderResult = CommonUtilities.StringToDatabaseProvider(options.DatabaseProviderRaw);
            if (databaseProviderResult.IsFailure)
            {
                Environment.ExitCode = 1;
                Console.Error.WriteLine(databaseProviderResult.Error);

                return;
            }

            var databaseProvider = databaseProviderResult.Value;

            // The target type stays null unless --ca is set. The checks below ensure it is
            // non-null whenever ca is true, which GetMigrationPackageName requires.
            TargetType? targetType = null;
            if (options.Ca)
            {
                if (string.IsNullOrWhiteSpace(options.TargetType))
                {
                    Environment.ExitCode = 1;
                    Console.Error.WriteLine("Не указан тип создаваемой базы данных для Архив УЦ. Доступные значения: catalogue, storage.");

                    return;
                }

                var targetTypeResult = StringToTargetType(options.TargetType);
                if (targetTypeResult.IsFailure)
                {
                    Environment.ExitCode = 1;
                    Console.Error.WriteLine(targetTypeResult.Error);

                    return;
                }

                targetType = targetTypeResult.Value;
            }

            // An omitted --command-timeout becomes 0 here.
            var connectionTimeout = options.ConnectionTimeoutRaw ?? 0;

            // For example, PostgreSql without --ca resolves to
            // "<base>/Archive.Database.PostgreSql.dll", and Oracle with --ca --type storage
            // resolves to "<base>/Archive.Database.Ca.DocumentStore.Oracle.dll".
            var migrationPackagePath = Path.Combine(s_contentRoot, GetMigrationPackageName(databaseProvider, options.Ca, targetType));

            // ConnectionStringRaw is known to be non-blank here because of the earlier check. The
            // target may be null and is resolved inside Migrate.
            var result = Migrate(options.ConnectionStringRaw.Trim(), options.TargetRaw?.Trim(), deployMode, databaseProvider, migrationPackagePath, options.Repair, connectionTimeout, options.DeployVersionRaw);
            if (result.IsFailure)
            {
                Environment.ExitCode = 1;
                Console.Error.WriteLine(result.Error);

                return;
            }

            Console.WriteLine("Миграция успешно выполнена.");

            return;
        }

        if (options.ManticoreSearch)
        {
            if (string.IsNullOrWhiteSpace(options.HostNameRaw))
            {
                Environment.ExitCode = 1;
                Console.Error.WriteLine("Не указан адрес службы ManticoreSearch.");

                return;
            }

            if (string.IsNullOrWhiteSpace(options.IndexNameRaw))
            {
                Environment.ExitCode = 1;
                Console.Error.WriteLine("Не указано имя индекса ManticoreSearch.");

                return;
            }

            // Both values passed the whitespace checks above, so trimming leaves them non-empty.
            var hostName = options.HostNameRaw.Trim();
            var indexName = options.IndexNameRaw.Trim();

            var result = ManticoreSearchIndexCreator.CreateIndex(indexName, hostName);
            if (result.IsFailure)
            {
                Environment.ExitCode = 1;
                Console.Error.WriteLine(result.Error);

                return;
            }

            Console.WriteLine($"Индекс {indexName} успешно создан.");

            return;
        }

        // Reached only when neither --database nor --manticore was given.
        Environment.ExitCode = 1;
        Console.Error.WriteLine("Не передан флаг --database или --manticore.");
    }

    /// <summary>
    /// Builds a provider-specific connection string and routine, then runs either a checksum repair
    /// or a deployment. Exceptions from the migrator calls are turned into a failed Result instead
    /// of escaping to Act.
    /// </summary>
    private static Result Migrate(
        string connectionStringRaw,
        string? targetDatabaseRaw,
        DeployMode deployMode,
        DatabaseProvider databaseProvider,
        string migrationPackagePath,
        bool repair,
        int connectionTimeout,
        int? deployVersion)
    {
        // A failure from the factory is passed on unchanged before any routine or package is
        // created.
        var connectionStringResult = ConnectionStringFactory.Get(connectionStringRaw, databaseProvider);
        if (connectionStringResult.IsFailure)
        {
            return Result.Failure(connectionStringResult.Error);
        }

        var connectionString = connectionStringResult.Value;

        // A blank or missing --target falls back to the default target derived from the connection
        // string.
        var target = string.IsNullOrWhiteSpace(targetDatabaseRaw)
            ? connectionString.GetDefaultTarget()
            : targetDatabaseRaw.Trim();

        // The package is built from the full path, which depends on provider, --ca and target
        // type.
        var package = new MigrationPackage(migrationPackagePath);

        // The using declarations dispose the migrator before the routine, in reverse order of
        // creation, when the method returns.
        using var dbRoutine = GetDbRoutine(databaseProvider, connectionString.Get(), target);

        dbRoutine.CommandTimeout = connectionTimeout;

        using var migrator = new Migrator(dbRoutine);
        try
        {
            // Repair opens a connection only for the checksum recalculation and ignores the
            // package, deploy mode and version.
            if (repair)
            {
                using (dbRoutine.Connect())
                {
                    migrator.RepairDatabaseChecksums();
                }
            }
            else
            {
                if (deployVersion != null)
                {
                    migrator.DeployVersion(package, deployVersion.Value, deployMode);
                }
                else
                {
                    migrator.Deploy(package, deployMode);
                }
            }
        }
        catch (Exception ex)
        {
            // Only the first inner exception is included. For example, an outer message "A" with
            // inner message "B" gives "A. Подробности: B.".
            if (ex.InnerException != null)
            {
                var innerException = ex.InnerException;

                return Result.Failure($"{ex.Message}. Подробности: {innerException.Message}.");
            }

            return Result.Failure(ex.Message);
        }

        return Result.Success();
    }

    /// <summary>
    /// Trims and lowercases the input, so " Upgrade " maps to UpgradeExisting. Matched values are
    /// implicitly converted into a successful Result, and anything else becomes a failure listing
    /// the allowed words.
    /// </summary>
    private static Result<DeployMode> StringToDeployMode(string deployModeRaw)
    {
        return deployModeRaw?.Trim().ToLower() switch
        {
            "create" => DeployMode.CreateNew,
            "use" => DeployMode.BeginUseEmpty,
            "upgrade" => DeployMode.UpgradeExisting,
            _ => Result.Failure<DeployMode>("Недопустимый режим миграции. Возможные значения: create, use, upgrade.")
        };
    }

    private static Result<TargetType> StringToTargetType(string targetTypeRaw)
    {
        // Enum.TryParse ignores case here, so "storage" gives Storage. It also accepts names such
        // as "unknown" or numeric strings, which is why the second condition rejects every parsed
        // value other than Catalogue and Storage.
        if (!Enum.TryParse(targetTypeRaw?.Trim(), true, out TargetType targetType)
            || targetType is not (Models.TargetType.Catalogue or Models.TargetType.Storage))
        {
            return Result.Failure<TargetType>("Неизвестный тип создаваемой базы данных для Архив УЦ. Возможные значения: catalogue, storage.");
        }

        return targetType;
    }

    /// <summary>
    /// Maps provider, CA flag and target type to a package file name. The CA names are split
    /// further into catalogue and document-store packages.
    /// </summary>
    private static string GetMigrationPackageName(DatabaseProvider provider, bool ca, TargetType? targetType)
    {
        // Act only sets ca together with a parsed target type, so this throw guards direct misuse;
        // it is not reachable from normal command-line input.
        if (ca && targetType == null)
        {
            throw new InvalidOperationException("Target type must be present when migrating Archive CA database.");
        }

        if (ca)
        {
            switch (targetType.Value)
            {
                case Models.TargetType.Catalogue:
                    return provider switch
                    {
                        DatabaseProvider.PostgreSql => "Archive.Database.Ca.PostgreSql.dll",
                        DatabaseProvider.Oracle => "Archive.Database.Ca.Oracle.dll",
                        _ => throw new ArgumentException("Unable to get migration package name. Invalid database provider.", nameof(provider)),
                    };

                case Models.TargetType.Storage:
                    return provider switch
                    {
                        DatabaseProvider.PostgreSql => "Archive.Database.Ca.DocumentStore.PostgreSql.dll",
                        DatabaseProvider.Oracle => "Archive.Database.Ca.DocumentStore.Oracle.dll",
                        _ => throw new ArgumentException("Unable to get migration package name. Invalid database provider.", nameof(provider)),
                    };

                // Unknown and any other enum value throw, because no package corresponds to them.
                case Models.TargetType.Unknown:
                default:
                    throw new InvalidOperationException("Unable to get migration package name.");
            }
        }

        // Without --ca, the target type is ignored and only the provider chooses the package.
        return provider switch
        {
            DatabaseProvider.PostgreSql => "Archive.Database.PostgreSql.dll",
            DatabaseProvider.Oracle => "Archive.Database.Oracle.dll",
            _ => throw new ArgumentException("Unable to get migration package name. Invalid database provider.", nameof(provider)),
        };
    }

    /// <summary>
    /// Creates the provider's routine from the plain connection string and the resolved target. Any
    /// provider other than PostgreSql or Oracle throws.
    /// </summary>
    private static DbRoutineBase GetDbRoutine(DatabaseProvider provider, string connectionString, string target)
    {
        return provider switch
        {
            DatabaseProvider.PostgreSql => new PgsqlRoutine(connectionString, target),
            DatabaseProvider.Oracle => new OracleRoutine(connectionString, target),
            _ => throw new ArgumentException("Unable to get database routine. Invalid database provider.", nameof(provider)),
        };
    }
}
