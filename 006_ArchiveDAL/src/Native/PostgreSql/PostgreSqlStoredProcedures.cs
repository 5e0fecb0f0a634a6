/*
 * Runs the PostgreSQL counterparts of the container status operations through EF Core. The two
 * functions are queried with FromSqlRaw on Containers, which maps each returned row to the
 * container entity and keeps only its Id. The SQL functions therefore have to return rows shaped
 * like that entity. ResetContainers runs a plain UPDATE through ExecuteSqlRaw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Archive.DAL.Base;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Archive.DAL.Native.PostgreSql;

static class PostgreSqlStoredProcedures
{
    public static List<Guid> GetUpdatedStatusDocs(
        ArchiveDbContext context, 
        int oldStatus, 
        int newStatus, 
        int numberOfDocuments)
    {
        // The statuses are cast to short, so the function receives smallint arguments and the
        // values must fit in a short.
        var oldParameter = new NpgsqlParameter
        {
            ParameterName = "@old_status",
            Value = (short)oldStatus,
        };

        var newParameter = new NpgsqlParameter
        {
            ParameterName = "@new_status",
            Value = (short)newStatus,
        };
        
        var docsAmountParameter = new NpgsqlParameter
        {
            ParameterName = "@number_of_documents",
            Value = numberOfDocuments,
        };

        // The query runs only when ToList enumerates it, and the Select makes it read just the Id
        // column of the function's result.
        var query = context.Containers
            .FromSqlRaw(
                "SELECT * FROM get_updated_status_docs(@old_status, @new_status, @number_of_documents)",
                oldParameter,
                newParameter,
                docsAmountParameter)
            .Select(d => d.Id);
        
        return query.ToList();
    }
    
    public static List<Guid> MarkContainers(ArchiveDbContext context, int oldStatus, int newStatus, int numberOfDocuments, DateTime now, DateTime threshold)
    {
        var oldParameter = new NpgsqlParameter
        {
            ParameterName = "@old_status",
            Value = (short)oldStatus,
        };

        var newParameter = new NpgsqlParameter
        {
            ParameterName = "@new_status",
            Value = (short)newStatus,
        };
        
        var docsAmountParameter = new NpgsqlParameter
        {
            ParameterName = "@number_of_documents",
            Value = numberOfDocuments,
        };
        
        // Both times are converted with ToUniversalTime before being sent as timestamptz. That
        // call treats a DateTime of Kind Unspecified as local time.
        var nowParameter = new NpgsqlParameter
        {
            ParameterName = "@now_arg",
			NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.TimestampTz,
            Value = now.ToUniversalTime(),
        };
        
        var thresholdParameter = new NpgsqlParameter
        {
            ParameterName = "@threshold",
			NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.TimestampTz,
            Value = threshold.ToUniversalTime(),
        };

        var query = context.Containers
            .FromSqlRaw(
                "SELECT * FROM mark_containers(@old_status, @new_status, @number_of_documents, @now_arg, @threshold)",
                oldParameter,
                newParameter,
                docsAmountParameter,
                nowParameter,
                thresholdParameter)
            .Select(d => d.Id);

        return query.ToList();
    }

    /// <summary>
    /// Unlike the other methods here, this one takes short statuses directly, so no cast is needed
    /// before they are sent.
    /// </summary>
    public static void ResetContainers(ArchiveDbContext context, short oldStatus, short newStatus)
    {
        var newParameter = new NpgsqlParameter
        {
            ParameterName = "@new_status",
            Value = newStatus,
        };
        
        var oldParameter = new NpgsqlParameter
        {
            ParameterName = "@old_status",
            Value = oldStatus,
        };

        // Npgsql matches these parameters to the @names in the SQL text, so their order in the
        // argument list does not matter.
        context.Database.ExecuteSqlRaw(
            "UPDATE documents SET status = @new_status WHERE status = @old_status",
            newParameter,
            oldParameter);
    }
}
