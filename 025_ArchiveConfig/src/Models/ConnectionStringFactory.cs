/*
 * Turns a raw connection string into the IConnectionString type for the given DatabaseProvider,
 * leaving validation to that type's Create method. An unrecognised provider value yields a failed
 * result instead of an exception.
 */
namespace Archive.Config.Models
{
    // Фабрика строк подключения.
    internal class ConnectionStringFactory
    {
        // Создаёт экземпляр строки подключения для
        // требуемой СУБД.
        public static Result<IConnectionString> Get(string connectionString, DatabaseProvider databaseProvider)
        {
            return databaseProvider switch
            {
                DatabaseProvider.PostgreSql =>
                    PostgreSqlConnectionString.Create(connectionString),
                DatabaseProvider.Oracle =>
                    OracleConnectionString.Create(connectionString),
                _ => Result.Failure<IConnectionString>("Неизвестный провайдер баз данных.")
            };
        }
    }
}
