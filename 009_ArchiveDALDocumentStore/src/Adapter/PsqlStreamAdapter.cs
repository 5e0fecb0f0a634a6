/*
 * Writes, reads and deletes document content in PostgreSQL. CreateDocumentAsync copies the
 * incoming stream block by block into a VarBinaryContentStream, passes each block to the signature
 * detector, and returns the stream id with the length. GetDocumentStream reads the whole content
 * for that id back into memory. DeleteStream removes it with raw SQL. The SQL texts and parameter
 * names come from Resources.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Archive.DAL.DocumentStore.Adapter.ExternalInterfaces;
using Archive.DAL.DocumentStore.Constants;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace Archive.DAL.DocumentStore.Adapter
{
  /// <summary>
  /// Stores document content in PostgreSQL as rows of the document content table, written through
  /// <see cref="VarBinaryContentStream"/>; the stream id is the handle of the content.
  /// </summary>
  public class PsqlStreamAdapter : ISqlStreamAdapter
  {
    private readonly DocumentStoreDbContext dbContext;
    private readonly IAutoDetectSignatureProvider autoDetectSignatureProvider;
    /// <summary>
    /// Makes a fresh context when GetDocumentStream is called with existingDbContext false; that
    /// context is disposed in its finally block.
    /// </summary>
    private readonly Func<DocumentStoreDbContext> dbContextProvider;

    /// <summary>
    /// Size of the copy buffer in CreateDocumentAsync; 81920 bytes matches the default of
    /// Stream.CopyTo.
    /// </summary>
    public long BufferBlockSize { get; set; } = 81920;

    public string ConnectionString => dbContext.ConnectionString;

    public long MaxFileSize { get; set; } = long.MaxValue;

    public PsqlStreamAdapter(
      DocumentStoreDbContext dbContext,
      IHashProviderFactory hashProviderFactory,
      IAutoDetectSignatureProvider autoDetectSignatureProvider,
      Func<DocumentStoreDbContext> dbContextProvider)
    {
      this.dbContext = dbContext;
      this.autoDetectSignatureProvider = autoDetectSignatureProvider;
      this.dbContextProvider = dbContextProvider;
    }

    /// <inheritdoc />
    public async Task<(string, long)> CreateDocumentAsync(Stream contentStream, bool smallFile = false)
    {
      var (streamId, stream) = await GetWriteableDocumentStream(smallFile);

      var buffer = new byte[BufferBlockSize];
      int count;
      while ((count = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
      {
        // Only the first count bytes are passed on, because the rest of the buffer can still hold
        // data from an earlier, longer read.
        autoDetectSignatureProvider?.ProcessBlock(buffer, count);
        await stream.WriteAsync(buffer, 0, count);
      }

      var length = stream.Length;
      // Length is read before Close. An empty source throws here, before Close is reached.
      if (length == 0)
      {
        throw new InvalidOperationException(Resources.FaultEmptyFile);
      }

      // Closing the stream writes the content row.
      stream.Close();
      return (streamId, length);
    }

    /// <inheritdoc />
    public Stream GetDocumentStream(string streamId, string storageFormat, bool preload = false, bool existingDbContext = true)
    {
      // The finally block disposes a context made here. The returned MemoryStream wraps the byte
      // array already read, so it outlives that context.
      var context = existingDbContext ? dbContext : dbContextProvider();
      try
      {
        var connection = context.Database.GetDbConnection();
        // A connection shared with the scoped context may already be open; only a closed one is
        // opened.
        if (connection.State != ConnectionState.Open)
        {
          connection.Open();
        }

        using var cmd = connection.CreateCommand();
        cmd.CommandText = Resources.SqlGetDocumentStreamInfo;
        cmd.Parameters.Add(new NpgsqlParameter(Resources.SqlStreamIdParameter, NpgsqlTypes.NpgsqlDbType.Varchar) { Value = streamId });

        // Only the first matching row is used. No row becomes FileNotFoundException carrying the
        // stream id.
        using var reader = cmd.ExecuteReader();
        if (!reader.Read())
        {
          throw new FileNotFoundException(Resources.FileNotFound, streamId);
        }

        // The whole content becomes one byte array before the reader and the command are disposed.
        return new MemoryStream((byte[])reader["binary_content"]);
      }
      finally
      {
        if (!existingDbContext)
        {
          context.Dispose();
        }
      }
    }

    /// <inheritdoc />
    public Task<(string, Stream)> GetWriteableDocumentStream(bool smallFile = false)
    {
      // The id comes from the new VarBinaryContentStream itself, so it is known before any content
      // is written.
      var stream = new VarBinaryContentStream(dbContext);
      return Task.FromResult<(string, Stream)>((stream.StreamId, stream));
    }

    /// <inheritdoc />
    public async Task DeleteStream(string streamId)
    {
      // streamId is sent as a typed Varchar parameter, not spliced into the SQL text.
      await dbContext.Database.ExecuteSqlRawAsync(
        Resources.SqlDeleteStream,
        new NpgsqlParameter(Resources.SqlStreamIdParameter, NpgsqlTypes.NpgsqlDbType.Varchar) { Value = streamId });
    }

    /// <summary>
    /// Has nothing to release. The injected context is not disposed here, and the contexts made by
    /// GetDocumentStream are disposed there.
    /// </summary>
    public void Dispose()
    {
    }
  }
}
