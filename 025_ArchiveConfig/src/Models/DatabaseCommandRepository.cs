/*
 * Runs the superuser and source-system certificate SQL over one connection that Open opens and
 * Dispose closes. A provider subclass passes its connection and constructor through Open and
 * supplies CreateTextParameter, so the same statements bind ":thumbprint" for its provider. Each
 * public method builds a command with CreateCommand, runs it, disposes it, and turns any exception
 * into a failed Result carrying the exception message.
 */
using System;
using System.Data.Common;

namespace Archive.Config.Models
{
    /// <summary>
    /// The superuser and source-system certificate commands over one open connection, for every provider: the
    /// provider's class gives the connection and the type its text parameters bind as. The SQL names its
    /// parameters with ':', which both Oracle and Npgsql take.
    /// </summary>
    internal abstract class DatabaseCommandRepository : IDatabaseCommandRepository
    {
        private readonly DbConnection _connection;

        protected DatabaseCommandRepository(DbConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// A connection that fails to open gives a failed Result rather than an exception.
        /// Otherwise the subclass instance is built on the now open connection and wrapped by
        /// Result's conversion from a value.
        /// </summary>
        protected static Result<IDatabaseCommandRepository> Open(DbConnection connection, Func<DbConnection, DatabaseCommandRepository> repository)
        {
            try
            {
                connection.Open();
            }
            catch (Exception ex)
            {
                return Result.Failure<IDatabaseCommandRepository>($"Не удалось подключиться к базе данных. Подробности: {ex.Message}.");
            }

            return repository(connection);
        }

        /// <summary>
        /// The UPDATE has no WHERE clause, so every superuser row gets the thumbprint. The affected
        /// row count is ignored, so zero updated rows still returns success.
        /// </summary>
        public Result SetSuperuserThumbprint(string thumbprint)
        {
            using DbCommand command = CreateCommandSetSuperuserThumbprint(thumbprint);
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
            using DbCommand command = CreateCommandGetSourceSystemCertificate(thumbprint);
            object? result;
            try
            {
                result = command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                return Result.Failure<bool>($"Не удалось проверить уникальность переданного отпечатка. Подробности: {ex.Message}.");
            }

            // ExecuteScalar gives null when no certificate row matches and 1 otherwise, so this is
            // true only for a thumbprint already present.
            return result != null;
        }

        public Result<string> GetSuperuserThumbprint()
        {
            using DbCommand command = CreateCommandGetSuperuserThumbprint();
            try
            {
                // Only the first row's value is read. No superuser row gives null and the first
                // failure; a NULL thumbprint column comes back as DBNull, which is not a string,
                // and gives the format failure.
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

        /// <summary>
        /// Only the connection needs releasing here, because each command is disposed by its own
        /// using.
        /// </summary>
        public void Dispose()
        {
            _connection.Close();
            _connection.Dispose();
        }

        private DbCommand CreateCommandSetSuperuserThumbprint(string thumbprint)
        {
            DbCommand command = CreateCommand(
                @"UPDATE ""superusers"" SET ""thumbprint"" = :thumbprint");
            DbParameter parameter = CreateTextParameter("thumbprint", thumbprint);
            command.Parameters.Add(parameter);
            return command;
        }

        private DbCommand CreateCommandGetSuperuserThumbprint()
        {
            return CreateCommand(
                @"SELECT ""thumbprint"" FROM ""superusers""");
        }

        private DbCommand CreateCommandGetSourceSystemCertificate(string thumbprint)
        {
            DbCommand command = CreateCommand(
                @"SELECT 1 FROM ""source_system_certificates"" WHERE ""thumbprint"" = :thumbprint");
            DbParameter parameter = CreateTextParameter("thumbprint", thumbprint);
            command.Parameters.Add(parameter);
            return command;
        }

        /// <summary>
        /// The name is passed without the ':' prefix; the subclass picks the provider's parameter
        /// type for text.
        /// </summary>
        protected abstract DbParameter CreateTextParameter(string parameterName, string value);

        private DbCommand CreateCommand(string commandText)
        {
            DbCommand command = _connection.CreateCommand();
            command.CommandText = commandText;
            return command;
        }
    }
}
