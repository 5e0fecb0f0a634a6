/*
 * Reads a configured provider name ("PostgreSql", "oracle", ...; case and surrounding spaces are
 * ignored) into DatabaseProvider; any other name gives Unknown.
 */
namespace Archive.DAL.Common.Models.Configuration;

public static class DatabaseProviderParser
{
    public static DatabaseProvider Parse(string providerName) =>
        providerName?.Trim().ToLowerInvariant() switch
        {
            "postgresql" => DatabaseProvider.PostgreSql,
            "oracle" => DatabaseProvider.Oracle,
            _ => DatabaseProvider.Unknown
        };
}
