/*
 * Declares feeding byte blocks in, then reading the resulting file signature.
 */
namespace Archive.DAL.DocumentStore.Adapter.ExternalInterfaces
{
  public interface IAutoDetectSignatureProvider
  {
    void ProcessBlock(byte[] buffer, int count);
    byte[] GetFileSignature();
  }
}
