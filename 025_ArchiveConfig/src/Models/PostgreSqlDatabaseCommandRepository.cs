using System;
using Npgsql;
using NpgsqlTypes;

namespace Archive.Config.Models
{
    internal class PostgreSqlDatabaseCommandRepository : IDatabaseCommandRepository
    {
        private readonly NpgsqlConnection _connection;

        private PostgreSqlDatabaseCommandRepository(NpgsqlConnection connection)
        {
            _connection = connection;
        }

        public static Result<IDatabaseCommandRepository> Create(IConnectionString connectionString)
        {
            NpgsqlConnection connection = new NpgsqlConnection(connectionString.Get());
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                return Result.Failure<IDatabaseCommandRepository>($"Не удалось подключиться к базе данных. Подробности: {ex.Message}.");
            }

            return new PostgreSqlDatabaseCommandRepository(connection);
        }

        public Result SetSuperuserThumbprint(string thumbprint)
        {
            using NpgsqlCommand command = CreateCommandSetSuperuserThumbprint(thumbprint);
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

        public Result<bool> ExistsThumbprint(string thumbprint)
        {
            using NpgsqlCommand command = CreateCommandGetSourceSystemCertificate(thumbprint);
            object? result;
            try
            {
                result = command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                return Result.Failure<bool>($"Не удалось проверить уникальность переданного отпечатка. Подробности: {ex.Message}.");
            }

            return result != null;
        }

        public Result<string> GetSuperuserThumbprint()
        {
            using NpgsqlCommand command = CreateCommandGetSuperuserThumbprint();
            try
            {
                object? result = command.ExecuteScalar();
                if (result == null)
                {
                    return Result.Failure<string>("Не удалось получить отпечаток сертификата суперпользователя.");
                }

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

        private NpgsqlCommand CreateCommandSetSuperuserThumbprint(string thumbprint)
        {
            NpgsqlCommand command = CreateCommand(
                @"UPDATE ""superusers"" SET ""thumbprint"" = @thumbprint");
            command.Parameters.Add(CreateVarcharParameter("thumbprint", thumbprint));
            return command;
        }

        private NpgsqlCommand CreateCommandGetSuperuserThumbprint()
        {
            return CreateCommand(
                @"SELECT ""thumbprint"" FROM ""superusers""");
        }

        private NpgsqlCommand CreateCommandGetSourceSystemCertificate(string thumbprint)
        {
            NpgsqlCommand command = CreateCommand(
                @"SELECT 1 FROM ""source_system_certificates"" WHERE ""thumbprint"" = @thumbprint");
            command.Parameters.Add(CreateVarcharParameter("thumbprint", thumbprint));
            return command;
        }

        private static NpgsqlParameter CreateVarcharParameter(string parameterName, string value)
        {
            return new NpgsqlParameter(parameterName, NpgsqlDbType.Varchar) { Value = value };
        }

        private NpgsqlCommand CreateCommand(string commandText)
        {
            return new NpgsqlCommand(commandText, _connection);
        }
    }
}
