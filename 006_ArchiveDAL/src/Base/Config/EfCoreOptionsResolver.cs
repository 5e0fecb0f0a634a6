/*
 * Turns a provider name into its IEfCoreConfig: the text is trimmed and lower-cased, so " Oracle "
 * selects Oracle, while null or any unknown name falls back to PostgreSQL.
 */
namespace Archive.DAL.Base.Config;

public static class EfCoreOptionsResolver
{
    public static IEfCoreConfig GetCoreConfig(string value)
    {
        return value?.Trim().ToLower() switch
        {
            "postgresql" => new PostgreSqlConfig(),
            "oracle" => new OracleConfig(),
            _ => new PostgreSqlConfig()
        };
    }
}
