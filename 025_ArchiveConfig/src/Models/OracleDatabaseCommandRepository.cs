/*
 * Oracle variant of DatabaseCommandRepository. Create passes a new OracleConnection and a
 * constructor callback to the base Open helper, and text parameters are bound as NVarchar2 input
 * parameters.
 */
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

namespace Archive.Config.Models
{
    internal class OracleDatabaseCommandRepository : DatabaseCommandRepository
    {
        /// <summary>
        /// Private, so instances come only through Create and Open.
        /// </summary>
        private OracleDatabaseCommandRepository(DbConnection connection) : base(connection)
        {
        }

        public static Result<IDatabaseCommandRepository> Create(IConnectionString connectionString)
        {
            return Open(new OracleConnection(connectionString.Get()), connection => new OracleDatabaseCommandRepository(connection));
        }

        protected override DbParameter CreateTextParameter(string parameterName, string value)
        {
            return new OracleParameter(
                parameterName,
                OracleDbType.NVarchar2,
                value,
                ParameterDirection.Input);
        }
    }
}
