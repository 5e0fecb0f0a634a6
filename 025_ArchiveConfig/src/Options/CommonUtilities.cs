/*
 * Resolves the database provider and connection string that several commands share. Both lookups
 * scan, in order, the config files of applications active for AppModule.All, skip files that do
 * not exist and take the value from the first file that has the key. The connection string needs
 * the provider first, because ConnectionStringFactory parses the raw string for that provider.
 */
using Archive.Common.Utilities.Json;
using Archive.Config.Models;
using CommandLine;

namespace Archive.Config.Options;

internal static class CommonUtilities
{
    public static Result<DatabaseProvider> StringToDatabaseProvider(string? databaseProviderRaw)
    {
        // Trims the text and parses it case-insensitively against the enum names. Null or unknown
        // text fails with a message listing PostgreSql and Oracle.
        if (!Enum.TryParse<DatabaseProvider>(databaseProviderRaw?.Trim(), true, out var databaseProvider))
            return Result.Failure<DatabaseProvider>("Неизвестный провайдер баз данных. Возможные значения: PostgreSql, Oracle.");
        return databaseProvider;
    }
    
    public static Result<DatabaseProvider> GetDatabaseProvider()
    {
        var configPaths = Applications
            .GetActive(AppModule.All)
            .Select(x => x.ConfigPath);
        foreach (var configPath in configPaths)
            if (File.Exists(configPath))
                using (var jsonEditor = new JsonFileEditor(configPath))
                {
                    var databaseProviderRaw = jsonEditor.GetOrDefault<string>("General.DatabaseProvider")?.Trim();
                    // The first file holding the key decides, so an unparsable value there fails
                    // at once without trying later files.
                    if (databaseProviderRaw is not null)
                        return StringToDatabaseProvider(databaseProviderRaw);
                }
        return Result.Failure<DatabaseProvider>("Провайдер баз данных не найден в конфигурационных файлах.");
    }

    public static Result<IConnectionString> GetConnectionString(DatabaseProvider databaseProvider, bool ca = false)
    {
        var configPaths = Applications
            .GetActive(AppModule.All)
            .Select(x => x.ConfigPath);
        foreach (var configPath in configPaths)
            if (File.Exists(configPath))
                using (var jsonEditor = new JsonFileEditor(configPath))
                {
                    var connectionStringRaw = jsonEditor.GetOrDefault<string>("ConnectionStrings.DefaultConnection")?.Trim();
                    // As with the provider, the first non-null value wins, and the factory's
                    // Result is returned unchanged, success or failure.
                    if (connectionStringRaw is not null)
                        return ConnectionStringFactory.Get(connectionStringRaw, databaseProvider);
                }
        return Result.Failure<IConnectionString>("Строка подключения к базе данных не найдена в конфигурационных файлах.");
    }
}
