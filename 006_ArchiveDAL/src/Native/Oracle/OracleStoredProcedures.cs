/*
 * Runs Oracle-side status changes for archive containers on the connection owned by the EF Core
 * context. Each method opens that connection itself and closes it in a finally block.
 * GetUpdatedStatusDocs and MarkContainers call stored functions that return the
 * NORTAVIO_ARCHIVE_CONTAINER_IDS collection. The driver maps that collection through
 * ContainerIdsFactory to ContainerIds, and the methods return its Guids as a list. ResetContainers
 * runs a plain UPDATE. BindByName is left at its default, so parameters bind by position and their
 * order must match the database declarations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Archive.DAL.Base;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

namespace Archive.DAL.Native.Oracle;

static class OracleStoredProcedures
{
    /// <summary>
    /// Sends oldStatus, newStatus and numberOfDocuments to the GET_UPDATED_STATUS_DOCS function and
    /// returns the Guids of the collection it yields.
    /// </summary>
    public static List<Guid> GetUpdatedStatusDocs(
        ArchiveDbContext context, 
        int oldStatus, 
        int newStatus, 
        int numberOfDocuments)
    {
        // The context has to be configured for Oracle, otherwise the as cast yields null.
        OracleConnection connection = context.Database.GetDbConnection() as OracleConnection;
        // Open is called before the try, so if it throws, the finally block with Close is not
        // reached.
        connection.Open();

        Guid []result;
        
        try
        {
        using (var command = new OracleCommand("GET_UPDATED_STATUS_DOCS", connection))
        {
            command.CommandType = CommandType.StoredProcedure;
            
            // The function result is added first, because binding is positional and the return
            // value takes the first slot of a stored function call.
            var returnParameter = new OracleParameter
            {
                ParameterName = "RETURN_VALUE",
                Direction = ParameterDirection.ReturnValue,
                OracleDbType = OracleDbType.Object,
                UdtTypeName = "NORTAVIO_ARCHIVE_CONTAINER_IDS"
            };
            command.Parameters.Add(returnParameter);
            
            var oldParameter = new OracleParameter
            {
                ParameterName = "old_status",
                Direction = ParameterDirection.Input,
                OracleDbType = OracleDbType.Int32,
                Value = oldStatus,
            };
            command.Parameters.Add(oldParameter);
            
            var newParameter = new OracleParameter
            {
                ParameterName = "new_status",
                Direction = ParameterDirection.Input,
                OracleDbType = OracleDbType.Int32,
                Value = newStatus,
            };
            command.Parameters.Add(newParameter);
            
            var amountParameter = new OracleParameter
            {
                ParameterName = "amount",
                Direction = ParameterDirection.Input,
                OracleDbType = OracleDbType.Int32,
                Value = numberOfDocuments,
            };
            command.Parameters.Add(amountParameter);     
            
            // Connection.Close still runs in the finally block if this throws.
            command.ExecuteNonQuery();
            
            // If the returned value is not a ContainerIds, result becomes null.
            result = (command.Parameters["RETURN_VALUE"].Value as ContainerIds)?.Value;
        }
        
        }
        finally
        {
            connection.Close();
        }
        
        // ToList needs a non-null array, so a null result makes this line throw
        // ArgumentNullException.
        return result.ToList() ;
    }
    
    /// <summary>
    /// Sets status to newStatus on every documents row whose status equals oldStatus. For example,
    /// oldStatus 2 and newStatus 0 turn every row with 2 back to 0. No row count is returned.
    /// </summary>
    public static void ResetContainers(ArchiveDbContext context, int oldStatus, int newStatus)
    {
        OracleConnection connection = context.Database.GetDbConnection() as OracleConnection;
        connection.Open();
        try
        {
        // Quoted identifiers are case-sensitive in Oracle, so the table and column must exist
        // under these exact lowercase names.
        using (var command = new OracleCommand(
                   "UPDATE \"documents\" SET \"status\" = :new_status WHERE \"status\" = :old_status", connection))
        {
            command.CommandType = CommandType.Text;
            
            // new_status is added before old_status because that is the order the placeholders
            // appear in the SQL text, and binding is by position rather than by the :name.
            var newParameter = new OracleParameter
            {
                ParameterName = "new_status",
                Direction = ParameterDirection.Input,
                OracleDbType = OracleDbType.Int32,
                Value = newStatus,
            };
            command.Parameters.Add(newParameter);
            
            var oldParameter = new OracleParameter
            {
                ParameterName = "old_status",
                Direction = ParameterDirection.Input,
                OracleDbType = OracleDbType.Int32,
                Value = oldStatus,
            };
            command.Parameters.Add(oldParameter);
            
            command.ExecuteNonQuery();    
        }
        
        }
        finally
        {
            connection.Close();
        }
    }

    /// <summary>
    /// Works like GetUpdatedStatusDocs, but calls MARK_CONTAINERS and also passes now and
    /// threshold. The DateTime values are sent as given, with no conversion to UTC, unlike the
    /// PostgreSQL version.
    /// </summary>
    public static List<Guid> MarkContainers(ArchiveDbContext context, int oldStatus, int newStatus, int numberOfDocuments, DateTime now, DateTime threshold)
    {
        OracleConnection connection = context.Database.GetDbConnection() as OracleConnection;
        connection.Open();
        
        Guid []result;
        
        try
        {
        using (var command = new OracleCommand("MARK_CONTAINERS", connection))
        {
            command.CommandType = CommandType.StoredProcedure;
            
            var returnParameter = new OracleParameter
            {
                ParameterName = "RETURN_VALUE",
                Direction = ParameterDirection.ReturnValue,
                OracleDbType = OracleDbType.Object,
                UdtTypeName = "NORTAVIO_ARCHIVE_CONTAINER_IDS"
            };
            command.Parameters.Add(returnParameter);
            
            var oldParameter = new OracleParameter
            {
                ParameterName = "old_status",
                Direction = ParameterDirection.Input,
                OracleDbType = OracleDbType.Int32,
                Value = oldStatus,
            };
            command.Parameters.Add(oldParameter);
            
            var newParameter = new OracleParameter
            {
                ParameterName = "new_status",
                Direction = ParameterDirection.Input,
                OracleDbType = OracleDbType.Int32,
                Value = newStatus,
            };
            command.Parameters.Add(newParameter);
            
            var amountParameter = new OracleParameter
            {
                ParameterName = "amount",
                Direction = ParameterDirection.Input,
                OracleDbType = OracleDbType.Int32,
                Value = numberOfDocuments,
            };
            command.Parameters.Add(amountParameter);     
                        
            // OracleDbType.TimeStamp carries no time zone, so the Kind of the DateTime does not
            // reach the database.
            var nowParameter = new OracleParameter
            {
                ParameterName = "now_arg",
                Direction = ParameterDirection.Input,
                OracleDbType = OracleDbType.TimeStamp,
                Value = now
            };
            command.Parameters.Add(nowParameter);
                        
            var thresholdParameter = new OracleParameter
            {
                ParameterName = "threshold",
                Direction = ParameterDirection.Input,
                OracleDbType = OracleDbType.TimeStamp,
                Value = threshold
            };
            command.Parameters.Add(thresholdParameter);
                        
            command.ExecuteNonQuery();
            
            // As in GetUpdatedStatusDocs, a value that is not a ContainerIds leaves result null,
            // and the ToList below then throws.
            result = (command.Parameters["RETURN_VALUE"].Value as ContainerIds)?.Value;
        }
        
        }
        finally
        {
            connection.Close();
        }
        
        return result.ToList();
    }
}
