/*
 * Declares asynchronous reading and writing of content streams keyed by container id.
 */
using System.IO;
using System.Threading.Tasks;

namespace Archive.DAL.DocumentStore.Adapter
{
  public interface IDocumentContentStreamAdapter
  {
    Task<Stream> Read(string containerId);

    Task Write(string containerId, Stream stream);
  }
}
