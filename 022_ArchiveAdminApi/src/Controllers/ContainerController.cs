/*
 * Adds administrative retry and force-update actions for document containers on top of the
 * container endpoints inherited from ContainerControllerCommon, to which the constructor forwards
 * all its dependencies. Each action first checks that the caller may manage the relevant storages.
 * It then hands the work to the saving logic together with the caller's source system id and
 * answers 204 with no body.
 */
using Archive.BL.DocumentLogic;
using Archive.BL.FormValidationLogic;
using Archive.Common.Utilities.License;
using Archive.Common.Utilities.License.Archive;
using Archive.Common.Utilities.Mime;
using Archive.Configuration.Options;
using static Archive.Enums.DocumentEnums;
using Archive.Web.Common.Base;
using Archive.DAL.DocumentRepository;
using Archive.Services.RabbitMq;
using NortaVio.Archive.Plugins.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Archive.BE.RequestModels;

namespace Archive.AdminApi.Controllers
{
    [ApiController]
    [Route("api/document")]
    public class ContainerController : ContainerControllerCommon<ContainerController>
    {
        private readonly ILogger<ContainerController> _logger;
        private readonly IDocumentSavingBL _savingBl;
        private readonly IFormValidationBl _formValidationBl;

        /// <summary>
        /// The CA license manager is optional and is passed to the base unchanged. The logger,
        /// saving logic and form validation are also kept locally for the actions below.
        /// </summary>
        public ContainerController(
            ILogger<ContainerController> logger,
            IDocumentSearchBl docSearchBl,
            IDocumentSavingBL savingBl,
            IHttpContextAccessor accessor,
            IFormValidationBl formValidationBl,
            IMimeTypeResolver mimeTypeResolver,
            IDocumentStoragePluginProvider documentStoragePluginProvider,
            ILicenseManager<GeneralLicenseInfo> generalLicenseManager,
            ILicenseManager<ApiLicenseInfo> apiLicenseManager,
            IOptions<ArchiveCaOptions> archiveCaOptions,
            IQueueService queueService,
            IContainerRepository containers,
            ILicenseManager<Common.Utilities.License.ArchiveCa.CaLicenseInfo>? caLicenseManager = null

            )
            : base(
                accessor, logger, docSearchBl, savingBl, formValidationBl, mimeTypeResolver,
                documentStoragePluginProvider, generalLicenseManager, apiLicenseManager, archiveCaOptions, queueService, containers, caLicenseManager
                )
        {
            _logger = logger;
            _savingBl = savingBl;
            _formValidationBl = formValidationBl;
        }

        [HttpPost]
        [Route("retryall")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> ProcessAllContainersAsync()
        {
            // Only an empty, non-null Manageable list is refused; a null list passes this check
            // and is used unchanged as the storage filter.
            if (CurrentUser.Manageable != null && CurrentUser.Manageable.Count == 0)
            {
                _logger.LogError(
                    "Попытка несанкционированного запуска повторной обработки контейнеров от пользователя {userName} (идентификатор: {userId}).",
                    CurrentUser.SourceSystem.Name,
                    CurrentUser.SourceSystem.Id
                );
                return Forbid();
            }

            // Limits the retry to containers in SavingError status within the storages the user
            // manages.
            var filters = new Filters()
            {
                StorageIds = CurrentUser.Manageable,
                Status = ContainerStatus.SavingError
            };

            // The source system id is null when the user has no source system.
            await _savingBl.RetryDocumentProcessingAsync(filters,CurrentUser.SourceSystem?.Id);

            return NoContent();
        }


        [HttpPost]
        [Route("{id}/retry")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> ProcessContainerAsync(Guid id)
        {
            // Looks up the storage state for the container with the second argument set to true;
            // the base class's RequireStorageManageable decides the failure result.
            var stateInfo = await _formValidationBl.GetStorageQuickLookOrDefaultAsync(id, true);
            if (!RequireStorageManageable(stateInfo, out var fail))
                return fail;

            await _savingBl.RetryDocumentProcessingAsync(id,CurrentUser.SourceSystem?.Id);

            return NoContent();
        }

        [HttpPut]
        [Route("{id}/forceupdate")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> ForceUpdateContainerAsync(Guid id)
        {
            var stateInfo = await _formValidationBl.GetStorageQuickLookOrDefaultAsync(id, true);
            if (!RequireStorageManageable(stateInfo, out var fail))
                return fail;

            // Passes SavedInDb as the status for the forced update, whereas the retry actions pass
            // no status.
            await _savingBl.ForceUpdateDocumentAsync(id,CurrentUser.SourceSystem?.Id, ContainerStatus.SavedInDb);

            return NoContent();
        }
    }
}
