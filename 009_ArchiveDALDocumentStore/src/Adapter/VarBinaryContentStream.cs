/*
 * Collects written bytes in memory and, on the first Close, inserts them as one row into
 * document_contents through the connection of the supplied DbContext. The row id is StreamId, a
 * new GUID string per instance, so callers keep StreamId to find the stored content later.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Archive.DAL.DocumentStore;
using Archive.DAL.DocumentStore.Constants;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Archive.DAL.DocumentStore.Adapter
{
  public class VarBinaryContentStream : MemoryStream
  {
    /// <summary>
    /// Set only after the insert succeeds, so a repeated Close or Dispose does not insert the same
    /// id twice; if the insert throws, it stays false.
    /// </summary>
    private bool isClosed;
    private readonly DocumentStoreDbContext dbContext;

    public string StreamId { get; }

    public VarBinaryContentStream(DocumentStoreDbContext dbContext)
    {
      StreamId = Guid.NewGuid().ToString();
      this.dbContext = dbContext;
    }

    public override void Close()
    {
      if (!isClosed)
      {
        var connection = dbContext.Database.GetDbConnection();

        if (connection == null)
        {
          throw new InvalidOperationException("Missing current SQL connection.");
        }

        // Opens the connection only when needed; this method leaves it open afterward.
        if (connection.State != ConnectionState.Open)
        {
          connection.Open();
        }

        // rewind current stream for save content from start byte
        Seek(0, SeekOrigin.Begin);

        using (var cmd = connection.CreateCommand())
        {
          cmd.CommandText = Resources.SqlWriteSmallFile;

          NpgsqlParameter param_id = new NpgsqlParameter(Resources.SqlStreamIdParameter, NpgsqlTypes.NpgsqlDbType.Varchar) { Value = StreamId.ToString() };
          cmd.Parameters.Add(param_id);

          NpgsqlParameter param_value = new NpgsqlParameter(Resources.BinaryContentParameter, NpgsqlTypes.NpgsqlDbType.Bytea) { Value = this.ToArray() };
          cmd.Parameters.Add(param_value);

          cmd.ExecuteNonQuery();
        }

        isClosed = true;
      }

      // Reached after a successful insert or on later calls, closing the underlying MemoryStream.
      base.Close();
    }
  }
}
