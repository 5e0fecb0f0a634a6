using Archive.Cryptography.CryptoServives;
using Archive.Cryptography.Models;
using Archive.DAL.DocumentStore.Adapter.ExternalInterfaces;

namespace Archive.BL.Ca.Crypto;

/// <summary>
/// The cryptography layer's HashProvider as the document store's IHashProvider.
/// </summary>
internal class DocumentStoreHashProvider : HashProvider, IHashProvider
{
    public DocumentStoreHashProvider(SafeCryptProviderHandle hProv, uint hashAlgId) : base(hProv, hashAlgId)
    {
    }

    public DocumentStoreHashProvider(uint hashAlgId, uint provType) : base(hashAlgId, provType)
    {
    }
}
