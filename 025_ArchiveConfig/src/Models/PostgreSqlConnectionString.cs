/*
 * Validates and holds a PostgreSQL connection string through NpgsqlConnectionStringBuilder,
 * exposing it through IConnectionString. Create rejects blank input and turns any exception thrown
 * while the builder parses the string into a failed Result. That way callers receive either a
 * wrapper or an error message, never an exception from parsing.
 */
using Npgsql;

namespace Archive.Config.Models
{
    internal class PostgreSqlConnectionString : IConnectionString
    {
        private readonly NpgsqlConnectionStringBuilder _builder;

        private PostgreSqlConnectionString(NpgsqlConnectionStringBuilder builder)
        {
            _builder = builder;
        }

        public static Result<IConnectionString> Create(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return Result.Failure<IConnectionString>("Строка подключения не может быть пустой.");
            }

            try
            {
                return new PostgreSqlConnectionString(new NpgsqlConnectionStringBuilder(connectionString));
            }
            catch
            {
                return Result.Failure<IConnectionString>("Не удалось создать строку подключения к PostgreSQL.");
            }
        }

        public string Get()
        {
            return _builder.ConnectionString;
        }

        public string GetDefaultTarget()
        {
            // A null Database falls back to Username, then to the literal "postgres".
            return _builder.Database ?? _builder.Username ?? "postgres";
        }
    }
}
