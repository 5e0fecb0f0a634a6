/*
 * Chooses the PostgreSQL or Oracle command repository for a provider value and creates it from the
 * given connection string.
 */
namespace Archive.Config.Models;

internal class DatabaseCommandRepositoryFactory
{
    public static Result<IDatabaseCommandRepository> Get(
        IConnectionString connectionString,
        DatabaseProvider provider)
    {
        // None and any undefined provider value return a failed Result instead of throwing.
        return provider switch
        {
            DatabaseProvider.PostgreSql => PostgreSqlDatabaseCommandRepository.Create(connectionString),
            DatabaseProvider.Oracle => OracleDatabaseCommandRepository.Create(connectionString),
            _ => Result.Failure<IDatabaseCommandRepository>("Неизвестный провайдер баз данных.")
        };
    }
}
