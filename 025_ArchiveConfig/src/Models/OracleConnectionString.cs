/*
 * Validates and holds an Oracle connection string through OracleConnectionStringBuilder, exposing
 * it through IConnectionString. Create rejects blank input. It also turns any exception thrown
 * while the builder parses the string into a failed Result, so callers get either a wrapper or an
 * error message. The default target is the builder's user ID.
 */
using Oracle.ManagedDataAccess.Client;

namespace Archive.Config.Models
{
    internal class OracleConnectionString : IConnectionString
    {
        private readonly OracleConnectionStringBuilder _builder;

        private OracleConnectionString(OracleConnectionStringBuilder builder)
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
                return new OracleConnectionString(new OracleConnectionStringBuilder(connectionString));
            }
            catch
            {
                return Result.Failure<IConnectionString>("Не удалось создать строку подключения к Oracle Database.");
            }
        }

        public string Get()
        {
            return _builder.ConnectionString;
        }

        public string GetDefaultTarget()
        {
            return _builder.UserID;
        }
    }
}
