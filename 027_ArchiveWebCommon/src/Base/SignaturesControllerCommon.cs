/*
 * Deletes one electronic-document signature by id, as an HTTP DELETE endpoint inherited by derived
 * API controllers. The signature id is first resolved to its container, and the container's
 * storage summary is fetched. The caller must then hold the SignDelete claim for that container
 * before the document service deletes the signature. Results become 404, the claim helper's
 * response, 204, or 400.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Archive.BL.DocumentLogic;
using Archive.BL.FormValidationLogic;
using Archive.Web.Model.BaseWebModels;
using Archive.Enums.Policys;

using NortaVio.Archive.Base;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Archive.Web.Common.Base;

public abstract class SignaturesControllerCommon : BaseApiController
{
    private IDocumentService _documentService;
    private IFormValidationBl _formValidationBl;
    private ILogger<SignaturesControllerCommon> _logger;

    protected SignaturesControllerCommon(
        IHttpContextAccessor contextAccessor,
        IDocumentService documentService,
        IFormValidationBl formValidationBl,
        ILogger<SignaturesControllerCommon> logger)
        : base(contextAccessor)
    {
        _documentService = documentService;
        _formValidationBl = formValidationBl;
        _logger = logger;
    }

    /// <summary>
    ///     Удаляет подпись из контейнера по ее идентификатору
    /// </summary>
    /// <param name="id">идентификатор подписи ЭД</param>
    /// <param name="cancellationToken">Токен отмены</param>
    /// <returns>результат удаления</returns>
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(200)]
    [HttpDelete]
    [Route("{id}")]
    public async Task<IActionResult> DeleteSignatureById([FromRoute] long id, CancellationToken cancellationToken)
    {
        // A null container id ends the request with 404 before any access check runs.
        var containerId = await _documentService.GetContainerIdBySignatureIdAsync(id, cancellationToken);
        if (containerId is null)
        {
            return NotFound(HandlerResult<object>.Failure("DocumentNotAvailable",
                "Документ не существует или недоступен."));
        }

        var storageQuickLook = await _formValidationBl
            .GetStorageQuickLookOrDefaultAsync(containerId.Value, true);
        // The claim check needs the container id found above. When it fails, the helper's response
        // in forbidden is returned as is.
        if (!this.RequireContainerClaim(_logger, containerId.Value, storageQuickLook, ClaimEnum.SignDelete,
            out var forbidden))
        {
            return forbidden!;
        }

        // The source system id is null when the current user has no source system.
        var deleted =
            await _documentService.DeleteSignatureAsync(id, CurrentUser.SourceSystem?.Id, cancellationToken);

        if (deleted.IsOk)
        {
            return NoContent();
        }

        // Both known error codes become 400 with different keys. Any other code throws
        // ArgumentException instead of producing a response.
        return deleted.Error switch
        {
            SignatureCode.LastSignatureDeletionError => BadRequest(HandlerResult<object>.Failure("ContainerLastSignature",
                "Невозможно удалить последнюю подпись из контейнера.")),
            SignatureCode.SignatureInUseError => BadRequest(HandlerResult<object>.Failure("ContainerNotAvailable",
                "Контейнер временно недоступен.")),
            _ => throw new ArgumentException($"Неизвестный тип ошибки: {deleted.Error}.")
        };
    }
}
