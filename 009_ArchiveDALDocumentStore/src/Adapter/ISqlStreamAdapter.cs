/*
 * Declares a disposable adapter that creates, opens and deletes stored document streams by string
 * id. It exposes its connection string and settable block and maximum file sizes. Creation returns
 * a string with a long, and a writable stream comes paired with a string.
 */
using System;
using System.Data.Common;
using System.IO;
using Archive.DAL.DocumentStore;
using System.Threading.Tasks;

namespace Archive.DAL.DocumentStore.Adapter
{
  public interface ISqlStreamAdapter : IDisposable
  {
    long BufferBlockSize { get; set; }

    string ConnectionString { get; }

    long MaxFileSize { get; set; }

    Task<(string, long)> CreateDocumentAsync(Stream contentStream, bool smallFile = false);

    Stream GetDocumentStream(string streamId, string storageFormat, bool preload = false, bool existingDbContext = true);

    Task<(string, Stream)> GetWriteableDocumentStream(bool smallFile = false);

    Task DeleteStream(string streamId);
  }
}
