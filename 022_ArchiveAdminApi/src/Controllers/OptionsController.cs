/*
 * Serves an admin HTTP API under api/options. Three read-only endpoints return the configured
 * modules, the enabled document storage plugins and the application's informational version. The
 * ocsp endpoints list, create, update and delete additional OCSP services. Each ocsp endpoint
 * first refuses a caller who is neither a super user nor has any manageable entries. Write
 * requests then go through the request validator, and only its validated request reaches the
 * manager; a failed validation returns the validator's own failure result. Listing reads straight
 * from the repository, passing the caller's manageable set.
 */
using Archive.Configuration.Options;
using Archive.DAL.Interfaces.Repositories;
using Archive.Web.Common.Base;
using Archive.Web.Model.BaseWebModels;
using Archive.Web.Model.Models.Options;
using NortaVio.Archive.Base;
using NortaVio.Archive.Plugins.Interfaces;
using NortaVio.Archive.Plugins;
using Org.BouncyCastle.Asn1;
using System;
using Microsoft.AspNetCore.Http.HttpResults;
using Archive.Common.Utilities.Version;
using Microsoft.AspNetCore.Http.Extensions;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Authorization;
using Archive.Web.Model.Models.AdditionalOcspServiceApi;
using Archive.BL.AdditionalOcspServices;
using Archive.BE.AdditionalOcspServices;
using Archive.BE.Signature;
using Archive.Web.Model.Validators;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Archive.AdminApi.Controllers;

[ApiController]
[Route("api/options")]
public class OptionsController : BaseApiController
{
    /// <summary>
    /// Built once in the constructor and returned unchanged by GetModules, so later changes to the
    /// options object are not seen through this field.
    /// </summary>
    private readonly Modules _modules;
    private readonly IDocumentStoragePluginProvider _documentStoragePluginProvider;
    private readonly IAdditionalOcspServiceRepository _ocsps;
    private readonly IAdditionalOcspServiceManager _additionalOcspServiceManager;
    private readonly IAdditionalOcspServiceApiRequestValidator _additionalOcspServiceRequestValidator;


    public OptionsController(
        IHttpContextAccessor context,
        IOptions<ArchiveCaOptions> archiveCaOptions,
        IDocumentStoragePluginProvider documentStoragePluginProvider,
        IAdditionalOcspServiceManager additionalOcspServiceManager,
        IAdditionalOcspServiceApiRequestValidator additionalOcspServiceRequestValidator,
        IAdditionalOcspServiceRepository ocsps) : base(context)
    {
        // The options value is read a single time here, when the controller instance is
        // constructed.
        _modules = new Modules(archiveCaOptions.Value);
        _documentStoragePluginProvider = documentStoragePluginProvider;
        _additionalOcspServiceManager = additionalOcspServiceManager;
        _additionalOcspServiceRequestValidator = additionalOcspServiceRequestValidator;
        _ocsps = ocsps;
    }

    [HttpGet]
    [Route("modules")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public ActionResult<HandlerResult<Modules>> GetModules()
    {
        return Ok(HandlerResult<Modules>.Success(_modules));
    }

    [HttpGet]
    [Route("plugins/ca")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public ActionResult<HandlerResult<IEnumerable<ArchiveCaPluginInfoResponse>>> GetPlugins()
    {
        // Only enabled plugins are listed, each reduced to its name and read-only flag. The Select
        // chain is not materialized here, so it is enumerated when the response is serialized.
        var plugins =
          _documentStoragePluginProvider
            .GetEnabled()
            .Select(x => x.Configuration)
            .Select(x => new ArchiveCaPluginInfoResponse(x.PluginName, x.ReadOnly));

        return Ok(HandlerResult<IEnumerable<ArchiveCaPluginInfoResponse>>.Success(plugins));
    }

    [HttpGet]
    [Route("version")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public ActionResult<HandlerResult<string>> GetVersionAsync()
    {
        // The getter may return null, and that null is passed into the success result as is.
        string? version = InformationalVersionGetter.Get();

        return Ok(HandlerResult<string>.Success(version));
    }

    [HttpGet]
    [Route("ocsp")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<HandlerResult<List<UserAdditionalServices>>>> GetOcsp(CancellationToken cancellationToken)
    {
        // Super users pass even with an empty manageable set. Any other user needs at least one
        // manageable entry, or gets 403.
        if (!CurrentUser.IsSuperUser && (CurrentUser.Manageable.Count == 0))
        {
            return Forbid();
        }

        var services = await _ocsps.GetAllAsync(CurrentUser.Manageable, cancellationToken);

        // Builds two grouping levels: services by UserId, then each user's services by IssuerCn.
        // For example, the rows (A, X), (A, Y) and (B, X) give two user groups, and user A holds
        // two issuer groups of one service each. GroupBy keeps the order in which keys first
        // appear in the repository result.
        var response = services.GroupBy(x => x.UserId, (userId, userServices) =>
        new UserAdditionalServices()
        {
            UserId = Option.ToNullable(userId),
            Issuers = userServices.GroupBy(x => x.IssuerCn, (issuerCn, issuerServices) =>
                 new IssuerAdditionalServices()
                 {
                     IssuerCn = issuerCn,
                     Services = issuerServices.Select(z => new AdditionalOcspServiceGetApiResponse(z)).ToList(),
                 }).ToList()
        }).ToList();

        return Ok(HandlerResult.Success<List<UserAdditionalServices>>(response));
    }

    [HttpPost]
    [Route("ocsp")]
    [ProducesResponseType(StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<string>> CreateOcsp(
        AdditionalOcspServiceCreateApiRequest request,
        CancellationToken cancellationToken)
    {
        if (!CurrentUser.IsSuperUser && (CurrentUser.Manageable.Count == 0))
        {
            return Forbid();
        }

        // A request with no UserId is accepted only from a super user; any other caller must name
        // a user.
        if (!request.UserId.HasValue && !CurrentUser.IsSuperUser)
        {
            return Forbid();
        }

        // Overwrites any Manageable value sent by the client with the caller's own set before
        // validation.
        request.Manageable = CurrentUser.Manageable;

        var result = await _additionalOcspServiceRequestValidator.ValidateCreateAsync(request, cancellationToken);

        if (!result.IsValid)
        {
            return result.FailResult;
        }

        var validatedRequest = result.ValidatedRequest;
        // No cancellation token is passed here, so the insert is not cancelled once validation has
        // passed.
        var serviceId = await _additionalOcspServiceManager.AddAsync(validatedRequest);

        var id = serviceId.ToString();
        // The Location URI appends "/id/" and the new id to the encoded request URL. For example,
        // .../api/options/ocsp with id 42 becomes .../api/options/ocsp/id/42, which is the shape
        // of DeleteOcsp's route.
        var uri = new Uri(Request.GetEncodedUrl() + "/id/" + id);
        return Created(uri, HandlerResult<string>.Success(id));
    }

    [HttpPut]
    [Route("ocsp")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult> UpdateOcspAsync([FromBody] AdditionalOcspServiceUpdateApiRequest request, CancellationToken cancellationToken)
    {
        if (!CurrentUser.IsSuperUser && (CurrentUser.Manageable.Count == 0))
        {
            return Forbid();
        }

        // The validator receives the caller through the request object rather than as a separate
        // argument.
        request.CurrentUser = CurrentUser;

        var result = await _additionalOcspServiceRequestValidator.ValidateUpdateAsync(request, cancellationToken);
        if (!result.IsValid)

        {
            return result.FailResult;
        }

        var validatedRequest = result.ValidatedRequest;
        await _additionalOcspServiceManager.UpdateAsync(validatedRequest);

        return NoContent();
    }

    [HttpPut]
    [Route("ocsp/bulk")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult> UpdateOcsp(List<AdditionalOcspServiceUpdateApiRequest> request, CancellationToken cancellationToken)
    {
        if (!CurrentUser.IsSuperUser && (CurrentUser.Manageable.Count == 0))
        {
            return Forbid();
        }

        // Every item in the batch gets the same current user before the whole list is validated in
        // one call. If that result is invalid, the method returns before UpdateAsync, so no item
        // in the batch is updated.
        foreach (var requestDTO in request)
        {
            requestDTO.CurrentUser = CurrentUser;
        }

        var result = await _additionalOcspServiceRequestValidator.ValidateUpdateAsync(request, cancellationToken);
        if (!result.IsValid)

        {
            return result.FailResult;
        }

        var validatedRequest = result.ValidatedRequest;
        // The validated batch is handed to the manager in a single call, with no cancellation
        // token.
        await _additionalOcspServiceManager.UpdateAsync(validatedRequest);

        return NoContent();
    }

    [HttpDelete]
    [Route("ocsp/id/{id}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult> DeleteOcsp(string id, CancellationToken cancellationToken)
    {
        if (!CurrentUser.IsSuperUser && (CurrentUser.Manageable.Count == 0))
        {
            return Forbid();
        }

        // The raw id string and the caller go to the validator, and only its validated request is
        // used for the delete.
        var result = await _additionalOcspServiceRequestValidator.ValidateDeleteByIdAsync(id, CurrentUser, cancellationToken);
        if (!result.IsValid)

        {
            return result.FailResult;
        }

        var validatedRequest = result.ValidatedRequest;
        // As with the updates, the manager call receives no cancellation token.
        await _additionalOcspServiceManager.DeletedByIdAsync(validatedRequest);

        return NoContent();
    }
}
