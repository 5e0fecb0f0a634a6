/*
 * Gives the shared command repository a PostgreSQL connection and Varchar-typed text parameters,
 * and Create passes both to the base Open.
 */
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;

namespace Archive.Config.Models
{
    internal class PostgreSqlDatabaseCommandRepository : DatabaseCommandRepository
    {
        private PostgreSqlDatabaseCommandRepository(DbConnection connection) : base(connection)
        {
        }

        public static Result<IDatabaseCommandRepository> Create(IConnectionString connectionString)
        {
            // The constructor is private, so instances come only from here and only after the
            // connection has opened.
            return Open(new NpgsqlConnection(connectionString.Get()), connection => new PostgreSqlDatabaseCommandRepository(connection));
        }

        protected override DbParameter CreateTextParameter(string parameterName, string value)
        {
            return new NpgsqlParameter(parameterName, NpgsqlDbType.Varchar) { Value = value };
        }
    }
}
