using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace Archive.Config.Models
{
    internal class OracleDatabaseCommandRepository : IDatabaseCommandRepository
    {
        private readonly OracleConnection _connection;

        private OracleDatabaseCommandRepository(OracleConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// The connection is opened here and owned by the repository until Dispose; on open failure
        /// the unopened connection is not disposed.
        /// </summary>
        public static Result<IDatabaseCommandRepository> Create(IConnectionString connectionString)
        {
            OracleConnection connection = new OracleConnection(connectionString.Get());
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                return Result.Failure<IDatabaseCommandRepository>($"Не удалось подключиться к базе данных. Подробности: {ex.Message}.");
            }

            return new OracleDatabaseCommandRepository(connection);
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so every row in superusers receives the same thumbprint;
        /// zero rows updated still reports success.
        /// </summary>
        public Result SetSuperuserThumbprint(string thumbprint)
        {
            using OracleCommand command = CreateCommandSetSuperuserThumbprint(thumbprint);
            try
            {
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                return Result.Failure($"Не удалось обновить отпечаток суперпользователя. Подробности: {ex.Message}.");
            }

            return Result.Success();
        }

        /// <summary>
        /// True when at least one source system certificate row matches exactly; a DBNull scalar
        /// also counts as found because only null is checked.
        /// </summary>
        public Result<bool> ExistsThumbprint(string thumbprint)
        {
            using OracleCommand command = CreateCommandGetSourceSystemCertificate(thumbprint);
            object? result;
            try
            {
                result = command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                return Result.Failure<bool>($"Не удалось проверить уникальность переданного отпечатка. Подробности: {ex.Message}.");
            }

            // ExecuteScalar returns null when no row matches, which maps to false.
            return result != null;
        }

        /// <summary>
        /// Reads the first row's thumbprint only; with several rows the choice depends on the
        /// database order.
        /// </summary>
        public Result<string> GetSuperuserThumbprint()
        {
            using OracleCommand command = CreateCommandGetSuperuserThumbprint();
            try
            {
                object? result = command.ExecuteScalar();
                if (result == null)
                {
                    return Result.Failure<string>("Не удалось получить отпечаток сертификата суперпользователя.");
                }

                // A DBNull column value is not a string, so a NULL thumbprint lands here rather
                // than in the null branch.
                if (result is not string thumbprint)
                {
                    return Result.Failure<string>("Отпечаток сертификата суперпользователя имеет некорректный формат.");
                }

                return thumbprint;
            }
            catch (Exception ex)
            {
                return Result.Failure<string>($"Не удалось получить отпечаток суперпользователя. Подробности: {ex.Message}.");
            }
        }

        public void Dispose()
        {
            _connection.Close();
            _connection.Dispose();
        }

        /// <summary>
        /// Identifiers are quoted, so the table and column names are case-sensitive in Oracle and
        /// must exist in lowercase.
        /// </summary>
        private OracleCommand CreateCommandSetSuperuserThumbprint(string thumbprint)
        {
            OracleCommand command = CreateCommand(
                @"UPDATE ""superusers"" SET ""thumbprint"" = :thumbprint");
            OracleParameter parameter = CreateNVarcharParameter("thumbprint", thumbprint);
            command.Parameters.Add(parameter);
            return command;
        }

        private OracleCommand CreateCommandGetSuperuserThumbprint()
        {
            return CreateCommand(
                @"SELECT ""thumbprint"" FROM ""superusers""");
        }

        private OracleCommand CreateCommandGetSourceSystemCertificate(string thumbprint)
        {
            OracleCommand command = CreateCommand(
                @"SELECT 1 FROM ""source_system_certificates"" WHERE ""thumbprint"" = :thumbprint");
            OracleParameter parameter = CreateNVarcharParameter("thumbprint", thumbprint);
            command.Parameters.Add(parameter);
            return command;
        }

        /// <summary>
        /// Binding as NVarchar2 keeps the comparison a parameterised string match rather than SQL
        /// text.
        /// </summary>
        private static OracleParameter CreateNVarcharParameter(string parameterName, string value)
        {
            return new OracleParameter(
                parameterName,
                OracleDbType.NVarchar2,
                value,
                ParameterDirection.Input);
        }

        private OracleCommand CreateCommand(string commandText)
        {
            return new OracleCommand(commandText, _connection);
        }
    }
}
