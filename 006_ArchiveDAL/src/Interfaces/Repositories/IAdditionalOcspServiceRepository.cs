/*
 * Declares storage operations for additional OCSP/TSP service entries, addressed by Guid id or by
 * issuer common name. Some members also take a list of manageable ids.
 */
using Archive.BE.Signature;

namespace Archive.DAL.Interfaces.Repositories;

public interface IAdditionalOcspServiceRepository
{
    Task<Guid> AddAsync(AdditionalService additionalOcspService);

    /// <summary>
    /// The id here is a string, whereas GetByIdAsync, DeleteByIdAsync and ExistsIdAsync take a
    /// Guid.
    /// </summary>
    Task<bool> UserCanChangeByIdAsync(List<int> manageable, string id, CancellationToken cancellationToken);

    Task<bool> ExistsByIdAsync(string id, CancellationToken cancellationToken);
    Task<List<AdditionalService>> GetAllAsync(List<int> manageable, CancellationToken cancellationToken);

    Task<IEnumerable<AdditionalService>> GetByIssuerAsync(string issuerCn);

    Task<AdditionalService?> GetByIdAsync(Guid id);

    Task<IEnumerable<AdditionalService>> GetByIdsAsync(IEnumerable<Guid> ids);

    /// <summary>
    /// Same lookup as GetByIssuerAsync, but with an ordering applied.
    /// </summary>
    Task<IEnumerable<AdditionalService>> GetByIssuerOrderedAsync(string issuerCn);

    Task UpdateAsync(AdditionalService additionalOcspService);

    /// <summary>
    /// This overload accepts many entries in one call.
    /// </summary>
    Task UpdateAsync(IEnumerable<AdditionalService> additionalOcspServices);

    Task DeleteAsync(AdditionalService additionalOcspService);

    Task DeleteByIssuerAsync(string issuerCn);

    Task DeleteByIdAsync(Guid id);

    Task<int> CountAllAsync();

    Task<int> CountIssuerAsync(string issuerCn);

    Task<bool> ExistsIssuerAsync(string issuerCn);
    Task<bool> ExistsIdAsync(Guid id);

    /// <summary>
    /// Checks the combination of issuer, OCSP URL, TSP URL and a nullable user id.
    /// </summary>
    Task<bool> ExistsAsync(string issuerCn, Uri ocspUrl, Uri tspUrl, int? userId, CancellationToken cancellationToken);
}
