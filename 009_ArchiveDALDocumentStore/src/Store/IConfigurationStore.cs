/*
 * Declares asynchronous retrieval of a database configuration id string.
 */
using System.Threading.Tasks;

namespace Archive.DAL.DocumentStore.Store
{
  public interface IConfigurationStore
  {
    Task<string> GetDatabaseConfigurationId();
  }
}
