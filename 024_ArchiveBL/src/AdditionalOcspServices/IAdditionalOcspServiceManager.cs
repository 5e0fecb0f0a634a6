/*
 * Contract for managing additional OCSP service records: create and get the new id, delete by id,
 * patch one record or a batch, and look up by id or by issuer CN.
 */
using Archive.BE.AdditionalOcspServices;
using Archive.BE.Signature;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archive.BL.AdditionalOcspServices;

public interface IAdditionalOcspServiceManager
{
    Task<Guid> AddAsync(AdditionalOcspServiceCreateValidatedRequest request);
    Task DeletedByIdAsync(Guid id);
    Task UpdateAsync(AdditionalOcspServiceUpdateValidatedRequest request);
    Task UpdateAsync(AdditionalOcspServiceListUpdateValidatedRequest request);
    Task<AdditionalService> GetByIdAsync(Guid id);
    Task<IEnumerable<AdditionalService>> GetByIssuerAsync(string issuerCn);
}
