/*
 * Declares a factory whose Get method supplies an IHashProvider.
 */
namespace Archive.DAL.DocumentStore.Adapter.ExternalInterfaces
{
  public interface IHashProviderFactory
  {
    IHashProvider Get();
  }
}
