/*
 * Manages stored records that tie an issuer certificate CN to an extra OCSP address, with an
 * optional TSP address, a priority and an optional user. All storage goes through the repository,
 * and each change is logged. Create builds a new entity in memory. Single update loads the stored
 * entity, applies only the fields the request supplies through the entity's setters, and writes it
 * back. List update loads every targeted entity in one query, patches them in memory, then saves
 * them in one call. Delete reads the record first so that its issuer and URL can still be logged
 * after removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Archive.BE.AdditionalOcspServices;
using Archive.BE.Signature;
using Archive.DAL.Interfaces.Repositories;
using NortaVio.Archive.Base;
using Microsoft.Extensions.Logging;

namespace Archive.BL.AdditionalOcspServices;

internal class AdditionalOcspServiceManager : IAdditionalOcspServiceManager
{
    private readonly ILogger<AdditionalOcspServiceManager> _logger;
    private readonly IAdditionalOcspServiceRepository _additionalOcspServiceRepository;

    public AdditionalOcspServiceManager(
        IAdditionalOcspServiceRepository additionalOcspServiceRepository,
        ILogger<AdditionalOcspServiceManager> logger)
    {
        _additionalOcspServiceRepository = additionalOcspServiceRepository;
        _logger = logger;
    }

    /// <summary>
    /// The Guid and the UTC Modified stamp are made here, not by the caller. Nullable TSP URL and
    /// user id are wrapped in Option so that absence is explicit on the entity.
    /// </summary>
    public async Task<Guid> AddAsync(AdditionalOcspServiceCreateValidatedRequest request)
    {
        AdditionalService additionalOcspService = new AdditionalService
        {
            Id = Guid.NewGuid(),
            IssuerCn = request.IssuerCertificateCn,
            Modified = DateTimeOffset.UtcNow,
            OcspUrl = request.OcspUrl,
            Priority = request.Priority,
            TspUrl = Option.FromNullable<Uri>(request.TspUrl),
            UserId = Option.FromNullable(request.UserId)
        };

        // The id returned and logged is the one the repository reports back.
        Guid id = await _additionalOcspServiceRepository.AddAsync(additionalOcspService);

        _logger.LogInformation(
            "Добавлен новый дополнительный адрес OCSP службы для издателя {@issuer}: {@ocspUrl}. " +
            "Идентификатор: {@id}.",
            additionalOcspService.IssuerCn,
            additionalOcspService.OcspUrl.ToString(),
            id.ToString());

        return id;
    }

    public async Task DeletedByIdAsync(Guid id)
    {
        // Read before the delete because afterwards the record is gone, and its id, issuer and URL
        // are needed for the log line.
        var additionalOcspService = await _additionalOcspServiceRepository.GetByIdAsync(id);

        await _additionalOcspServiceRepository.DeleteByIdAsync(id);

        _logger.LogInformation(
            "Удалён дополнительный адрес OCSP службы с идентификатором {@id} для издателя {@issuer}: {@ocspUrl}.",
            additionalOcspService.Id.ToString(),
            additionalOcspService.IssuerCn,
            additionalOcspService.OcspUrl.ToString());
    }

    public async Task<AdditionalService> GetByIdAsync(Guid id)
    {
        return await _additionalOcspServiceRepository.GetByIdAsync(id);
    }

    public async Task<IEnumerable<AdditionalService>> GetByIssuerAsync(string issuerCn)
    {
        var additionalOcspServices = await _additionalOcspServiceRepository.GetByIssuerAsync(issuerCn);
        // ToList materialises the repository sequence, so the caller gets a concrete list rather
        // than a deferred query.
        return additionalOcspServices.ToList();
    }

    /// <summary>
    /// Patch semantics: a null or absent field keeps the stored value. For example, a request with
    /// only Priority = 5 changes the priority and leaves the OCSP URL, TSP URL and issuer as they
    /// were.
    /// </summary>
    public async Task UpdateAsync(AdditionalOcspServiceUpdateValidatedRequest request)
    {
        var additionalOcspService = await _additionalOcspServiceRepository.GetByIdAsync(request.Id);

        if (request.OcspUrl != null)
        {
            additionalOcspService.SetOcspUrl(request.OcspUrl);
        }

        // A null TspUrl alone keeps the current address; it is cleared only when the DeleteTspUrlIfEmpty
        // flag is set and no new URL is given.
        if (request.TspUrl != null)
        {
            additionalOcspService.SetTspUrl(request.TspUrl);
        }
        else if (request.Flags.HasFlag(AdditionalOcspServiceUpdateValidatedRequest.UpdateFlags.DeleteTspUrlIfEmpty))
        {
            additionalOcspService.SetTspUrl(null);
        }

        if (request.IssuerCn != null)
        {
            additionalOcspService.SetIssuerCertificateCn(request.IssuerCn);
        }

        if (request.Priority.HasValue)
        {
            additionalOcspService.SetPriority(request.Priority.Value);
        }

        await _additionalOcspServiceRepository.UpdateAsync(additionalOcspService);

        _logger.LogInformation(
            "Изменён дополнительный адрес OCSP службы с идентификатором {@id}.",
            additionalOcspService.Id.ToString());
    }

    public async Task UpdateAsync(AdditionalOcspServiceListUpdateValidatedRequest request)
    {
        // These ids drive both the single batch fetch and the final log message.
        var ids = request.GetIds();

        List<AdditionalService> additionalOcspServices =
            (await _additionalOcspServiceRepository.GetByIdsAsync(ids)).ToList();

        // Each request is applied, in order, to the entity with its id; an id that is no longer
        // stored is skipped.
        for (int i = 0; i < request.Requests.Count; i++)
        {
            // Find is a linear scan of the loaded list. If two requests carry the same id, both
            // patch the same entity in order, so for a field both set, the later request's value
            // wins.
            var additionalOcspService = additionalOcspServices.Find(x => x.Id == request.Requests[i].Id);
            if (additionalOcspService == null)
            {
                continue;
            }

            if (request.Requests[i].OcspUrl != null)
            {
                additionalOcspService.SetOcspUrl(request.Requests[i].OcspUrl);
            }

            if (request.Requests[i].TspUrl != null)
            {
                additionalOcspService.SetTspUrl(request.Requests[i].TspUrl);
            }
            else if (request.Requests[i].Flags.HasFlag(AdditionalOcspServiceUpdateValidatedRequest.UpdateFlags.DeleteTspUrlIfEmpty))
            {
                additionalOcspService.SetTspUrl(null);
            }

            if (request.Requests[i].IssuerCn != null)
            {
                additionalOcspService.SetIssuerCertificateCn(request.Requests[i].IssuerCn);
            }

            if (request.Requests[i].Priority.HasValue)
            {
                additionalOcspService.SetPriority(request.Requests[i].Priority!.Value);
            }
        }

        // One save call covers the whole loaded list, so nothing is written until every request
        // has been applied.
        await _additionalOcspServiceRepository.UpdateAsync(additionalOcspServices);

        // Logs every requested id, including any that were skipped because no stored entity
        // matched.
        _logger.LogInformation(
            "Изменёны дополнительный адреса OCSP служб с идентификаторами {@ids}.",
            ids);
    }
}
