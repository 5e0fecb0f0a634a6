/*
 * Contract that turns raw additional OCSP service inputs into validated forms inside
 * ValidationResult, covering create, lookup by issuer or id, delete and update.
 */
using Archive.BE.AdditionalOcspServices;
using Archive.BE.Auth;
using Archive.Web.Model.Models.AdditionalOcspServiceApi;

namespace Archive.Web.Model.Validators;
using System.Threading.Tasks;

public interface IAdditionalOcspServiceApiRequestValidator
{
    public Task<ValidationResult<AdditionalOcspServiceCreateValidatedRequest>> ValidateCreateAsync(
        AdditionalOcspServiceCreateApiRequest request, CancellationToken cancellationToken);
    
    public Task<ValidationResult<string>> ValidateGetByIssuerAsync(string? issuerCnRaw);
    
    /// <summary>
    /// The raw id string is parsed into a Guid, and the current user is passed in so deletion can
    /// be checked against that user.
    /// </summary>
    public Task<ValidationResult<Guid>> ValidateDeleteByIdAsync(
        string? idRaw, ArchivePrincipal currentUser, CancellationToken cancellationToken);
    
    public Task<ValidationResult<Guid>> ValidateGetByIdAsync(string? idRaw);
    
    public Task<ValidationResult<AdditionalOcspServiceUpdateValidatedRequest>> ValidateUpdateAsync(
        AdditionalOcspServiceUpdateApiRequest request, 
        CancellationToken cancellationToken);
    
    /// <summary>
    /// This overload validates a whole list of updates and returns one list-level result rather
    /// than one result per item.
    /// </summary>
    public Task<ValidationResult<AdditionalOcspServiceListUpdateValidatedRequest>> ValidateUpdateAsync(
        List<AdditionalOcspServiceUpdateApiRequest> request, 
        CancellationToken cancellationToken);
}
