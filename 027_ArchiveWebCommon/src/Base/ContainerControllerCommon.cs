/*
 * Serves the container endpoints of an ASP.NET Core API: filtered search and count, status,
 * history, signature download, metadata search and editing, creation from content or from a hash,
 * update and deletion. Most per-container actions follow one pattern. They look up a
 * StorageQuickLook for the container, pass it to a Require* guard that returns false and hands
 * back a ready ActionResult through its out parameter, and only then call the search or saving
 * logic or the container repository. The creation actions also check the licence and reject
 * superusers before they look at the storage. Content creation goes further: it can require the
 * Archive CA subsystem and a writable plugin, splits the upload with Detach into parallel document
 * and signature lists, checks the signatures are CAdES, saves the container, and then queues a
 * save request that carries the new id.
 */
using Archive.BE;
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.BE.RequestModels;
using Archive.BL.DocumentLogic;
using Archive.BL.FormValidationLogic;
using Archive.Configuration.Options;
using Archive.Common.Utilities.License;
using Archive.Common.Utilities.License.Archive;
using Archive.Common.Utilities.License.ArchiveCa;
using Archive.Common.Utilities.Mime;
using Archive.Cryptography.Helpers;
using Archive.Cryptography.Models;
using Archive.DAL.DocumentRepository;
using static Archive.Enums.DocumentEnums;
using Archive.Enums.Logs;
using Archive.Helpers;
using Archive.Services.RabbitMq;
using Archive.Web.Common.Attributes;
using Archive.Web.Common.Base;
using Archive.Web.Common.Utilities;
using Archive.Web.Model.BaseWebModels;
using Archive.Web.Model.Extensions;
using Archive.Web.Model.Models.DocumentModel;
using NortaVio.Archive.Plugins.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Archive.Web.Common.Base
{
	/// <summary>
	/// TController types the injected logger and is the type argument for the claim-check extension
	/// methods. The class therefore carries no state of its own beyond the injected services.
	/// </summary>
	public class ContainerControllerCommon<TController> : BaseApiController
	{
		private readonly ILogger<TController> _logger;
		private readonly IDocumentSearchBl _docSearchBl;
		private readonly IDocumentSavingBL _savingBl;
		private readonly IFormValidationBl _formValidationBl;
		/// <summary>
		/// Holds the options snapshot read once in the constructor. RequireArchiveCa consults its
		/// UseArchiveCa flag before anything touches the CA licence manager.
		/// </summary>
		private readonly ArchiveCaOptions _archiveCaOptions;
		private readonly IMimeTypeResolver _mimeTypeResolver;
		private readonly IDocumentStoragePluginProvider _documentStoragePluginProvider;
		private readonly ILicenseManager<GeneralLicenseInfo> _generalLicenseManager;
		private readonly ILicenseManager<ApiLicenseInfo> _apiLicenseManager;
		/// <summary>
		/// Used only by CreateContainerAsync, and only when the request asks for the Archive CA. It
		/// sends a message after the container has been saved, so the message can carry the new
		/// container id.
		/// </summary>
		private readonly IQueueService _documentQueueService;
		/// <summary>
		/// Repository behind the metadata endpoints: search by key and value, the existence check,
		/// reading the container for old values, add, update, delete, and the history entries
		/// written after each change.
		/// </summary>
		private readonly IContainerRepository _containers;
		/// <summary>
		/// May be null because the constructor parameter defaults to null. RequireArchiveCa
		/// dereferences it only after the UseArchiveCa option has passed, so a registration is
		/// needed whenever that option is on.
		/// </summary>
		private readonly ILicenseManager<CaLicenseInfo>? _caLicenseManager;

		/// <summary>
		/// Every dependency except the CA licence manager is required. The trailing optional
		/// parameter lets the controller be built where no CA licence manager is supplied.
		/// </summary>
		public ContainerControllerCommon(
			IHttpContextAccessor accessor,
			ILogger<TController> logger,
			IDocumentSearchBl docSearchBl,
			IDocumentSavingBL savingBl,
			IFormValidationBl formValidationBl,
			IMimeTypeResolver mimeTypeResolver,
			IDocumentStoragePluginProvider documentStoragePluginProvider,
			ILicenseManager<GeneralLicenseInfo> generalLicenseManager,
			ILicenseManager<ApiLicenseInfo> apiLicenseManager,
			IOptions<ArchiveCaOptions> archiveCaOptions,
			IQueueService queueService,
			IContainerRepository containers,
			ILicenseManager<CaLicenseInfo>? caLicenseManager = null) : base(accessor)
		{
			_logger = logger;
			_docSearchBl = docSearchBl;
			_savingBl = savingBl;
			_formValidationBl = formValidationBl;
			_mimeTypeResolver = mimeTypeResolver;
			_documentStoragePluginProvider = documentStoragePluginProvider;
			_generalLicenseManager = generalLicenseManager;
			_apiLicenseManager = apiLicenseManager;
			_documentQueueService = queueService;
			_caLicenseManager = caLicenseManager;
			_containers = containers;
			// IOptions.Value is read once here. The controller keeps that snapshot for its
			// lifetime instead of re-reading the options on each request.
			_archiveCaOptions = archiveCaOptions.Value;
		}

		/// <summary>
        /// Получение подписей по идентификатору контейнера
        /// </summary>
        /// <param name="id">Идентификатор контейнера</param>
        /// <returns>Архив с подписями.</returns>
        /// <response code="200">Подписи успешно загружены и упакованы.</response>
        /// <response code="400">Контейнер не найден.</response>
        /// <response code="500">Внутренняя ошибка сервера.</response>
        [HttpGet]
        [Route("{id}/sign")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        public async Task<ActionResult> GetSignaturesAsync(Guid id)
        {
            // Resolves the storage that owns container id. The resulting StorageQuickLook drives
            // both the claim check and the storage name and id written to the log below.
            var storage = await _formValidationBl
                .GetStorageQuickLookOrDefaultAsync(id, isWriteOperation: true);
            // The Download claim on the container's storage gates the signature export. On refusal
            // the guard's ready-made result is returned unchanged.
            if (!RequireStorageClaim(storage, Enums.Policys.ClaimEnum.Download, out var fail))
                return fail;

            var container = await _docSearchBl.GetSignatures(id);
            // Callers without a SourceSystem are logged under the label "Суперпользователь" with
            // id 0, so the audit line is still complete for superuser downloads.
            _logger.LogInformation("Пользователь {userName} (идентификатор: {userId}) скачал подписи из " +
                    "контейнера {containerId} из хранилища {storageName} (идентификатор: {storageId}).",
                CurrentUser.SourceSystem?.Name ?? "Суперпользователь",
                CurrentUser.SourceSystem?.Id ?? 0,
                id.ToString(),
                storage.Name,
                storage.Id);
            // The bytes from SignatureProcessor.Compress are returned as a file response with the
            // application/zip content type and the download name signatures.zip.
            return File(
                SignatureProcessor.Compress(container),
                "application/zip",
                "signatures.zip");
        }


        /// <summary>
        /// Поиск контейнеров по фильтрам
        /// </summary>
        /// <param name="requestApi">Фильтры поиска контейнера</param>
        /// <returns>Результат выполнения операции.</returns>
        /// <response code="200">Поиск завершен успешно.</response>
        /// <response code="400">Ошибка в фильтрах поиска.</response>
        /// <response code="404">Базового объекта в фильтрах поиска не существует.</response>
        /// <response code="500">Внутренняя ошибка сервера.</response>
        [HttpPost]
        [Route("search")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<HandlerResult<List<SearchContainerResponse>>>> GetContainersAsync([FromBody] SearchContainerRequest requestApi)
        {
            // A request with no filter object gets an empty one. For a non-superuser, it is also
            // narrowed to the storages where that user holds Read or Manage, so a bare search
            // never spans storages the user cannot see.
            if (requestApi.Filters == null)
            {
                requestApi.Filters = new FiltersRequest();
                if (!CurrentUser.IsSuperUser)
                {
                    requestApi.Filters.StorageIds = CurrentUser.StorageIds
                        .Where(i => CurrentUser.HasClaim(i, Enums.Policys.ClaimEnum.Read) || CurrentUser.HasClaim(i, Enums.Policys.ClaimEnum.Manage))
                        .ToList();
                }
            }

            // Covers a filter object that arrives without StorageIds. Non-superusers get the same
            // Read-or-Manage default, while superusers keep a null list and the storage
            // restriction is left entirely to the search logic.
            if (requestApi.Filters.StorageIds == null && !CurrentUser.IsSuperUser)
            {
                requestApi.Filters.StorageIds = CurrentUser.StorageIds
                    .Where(i => CurrentUser.HasClaim(i, Enums.Policys.ClaimEnum.Read) || CurrentUser.HasClaim(i, Enums.Policys.ClaimEnum.Manage))
                    .ToList();
            }

            // Если это не SU, проверяется, что запрошенные хранилища доступны пользователю
            if (!CurrentUser.IsSuperUser)
            {
                // Runs only for non-superusers, after the defaults above, so StorageIds is
                // non-null here. The list is either the caller's own or the default built from the
                // user's storages.
                var existsAllStorages = requestApi.Filters.StorageIds!.Inside(CurrentUser.StorageIds);

                // Если хоть одно из хранилищ недоступно, выводится 404
                if (!existsAllStorages)
                    return NotFound(HandlerResult.Failure("StorageDoesntExist", "Хранилище не существует или недоступно."));

                // Если у пользователя нет прав на чтение и на управление хотя бы одного из хранилищ, выбрасывается ошибка аутентификации
                if (!CurrentUser.HasClaim(requestApi.Filters.StorageIds!, Enums.Policys.ClaimEnum.Manage) &&
                    !CurrentUser.HasClaim(requestApi.Filters.StorageIds!, Enums.Policys.ClaimEnum.Read))
                {
                    // The attempt is logged at error level with the user's source-system id and
                    // the requested storage ids before the Forbid response is produced.
                    _logger.LogError("Попытка несанкционированного доступа при поиске контейнеров. " +
                        "Идентификатор пользователя: {@id}. Запрашиваемые хранилища: {@storageIds}.",
                        CurrentUser.SourceSystem?.Id,
                        requestApi.Filters?.StorageIds!);
                    // Forbid with no scheme argument hands the response to the default
                    // authentication scheme's forbid handler.
                    return Forbid();
                }
            }

            // The source-system filter is checked only when it is set. Its existence is tested
            // against the storage list already scoped above, so a source system outside those
            // storages yields 404 rather than an empty result.
            if (requestApi.Filters!.SourceSystemId != null && !await _formValidationBl
                    .ExistsNotDeletedSourceSystemAsync(
                    requestApi.Filters.SourceSystemId.Value, requestApi.Filters.StorageIds))
            {
                return NotFound(HandlerResult.Failure("ISDoesntExist", "Информационная система не существует или недоступна."));
            }

            // Conversion to the domain request happens only after every access and existence check
            // has passed, so the search logic never receives an unchecked storage list.
            var requestCore = requestApi.ToDomainObject();
            var documents = await _docSearchBl.GetDocumentsAsync(requestCore);
            // Ok wraps the value in an OkObjectResult. The response body is therefore serialized
            // from the runtime DocumentList object.
            return Ok(HandlerResult<DocumentList>.Success(documents));
        }

        /// <summary>
        /// Получение количества контейнеров, удовлетворяющих фильтрам.
        /// </summary>
        /// <param name="requestApi">Фильтры.</param>
        /// <returns>Результат выполнения операции.</returns>
        /// <response code="200">Операция выполнена успешно.</response>
        /// <response code="404">Базового объекта в фильтрах поиска не существует.</response>
        /// <response code="500">Внутренняя ошибка сервера.</response>
        [HttpPost]
        [Route("search/count")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<HandlerResult<long>>> CountContainersAsync([FromBody] CountContainersRequest requestApi)
        {
            // Applies the same defaulting and storage scoping as the search endpoint, step for
            // step. The count is computed over the same storage set that search would use for
            // these filters.
            if (requestApi.Filters == null)
            {
                requestApi.Filters = new FiltersRequest();
                if (!CurrentUser.IsSuperUser)
                {
                    requestApi.Filters.StorageIds = CurrentUser.StorageIds
                        .Where(i => CurrentUser.HasClaim(i, Enums.Policys.ClaimEnum.Read) || CurrentUser.HasClaim(i, Enums.Policys.ClaimEnum.Manage))
                        .ToList();
                }
            }

            // As in search, a missing storage list is filled only for non-superusers. A
            // superuser's null list passes through to the count unchanged.
            if (requestApi.Filters.StorageIds == null && !CurrentUser.IsSuperUser)
            {
                requestApi.Filters.StorageIds = CurrentUser.StorageIds
                    .Where(i => CurrentUser.HasClaim(i, Enums.Policys.ClaimEnum.Read) || CurrentUser.HasClaim(i, Enums.Policys.ClaimEnum.Manage))
                    .ToList();
            }

            // Если это не SU, проверяется, что запрошенные хранилища доступны пользователю
            if (!CurrentUser.IsSuperUser)
            {
                var existsAllStorages = requestApi.Filters.StorageIds!.Inside(CurrentUser.StorageIds);

                // Если хоть одно из хранилищ недоступно, выводится 404
                if (!existsAllStorages)
                    return NotFound(HandlerResult.Failure("StorageDoesntExist", "Хранилище не существует или недоступно."));

                // Если у пользователя нет прав на чтение и на управление хотя бы одного из хранилищ, выбрасывается ошибка аутентификации
                if (!CurrentUser.HasClaim(requestApi.Filters.StorageIds!, Enums.Policys.ClaimEnum.Manage) &&
                    !CurrentUser.HasClaim(requestApi.Filters.StorageIds!, Enums.Policys.ClaimEnum.Read))
                {
                    _logger.LogError("Попытка несанкционированного доступа при поиске контейнеров. " +
                        "Идентификатор пользователя: {@id}. Запрашиваемые хранилища: {@storageIds}.",
                        CurrentUser.SourceSystem?.Id,
                        requestApi.Filters?.StorageIds!);
                    return Forbid();
                }
            }

            // Existence of the requested source system is checked within the scoped storages
            // before counting; an unknown or deleted one gives 404.
            if (requestApi.Filters!.SourceSystemId != null && !await _formValidationBl
                    .ExistsNotDeletedSourceSystemAsync(
                    requestApi.Filters.SourceSystemId.Value, requestApi.Filters.StorageIds))
            {
                return NotFound(HandlerResult.Failure("ISDoesntExist", "Информационная система не существует или недоступна."));
            }

            var requestCore = requestApi.ToDomainObject();
            // The count comes back as a long and is wrapped in HandlerResult<long>. No paging or
            // sorting from the request is involved here.
            var count = await _docSearchBl.CountContainersAsync(requestCore);
            return Ok(HandlerResult<long>.Success(count));
        }

        /// <summary>
        /// Получение количества контейнеров, ожидающих подписания доверенных ролей, в управляемых пользователем хранилищах.
        /// </summary>
        /// <returns>Результат выполнения операции.</returns>
        /// <response code="200">Операция выполнена успешно.</response>
        /// <response code="500">Внутренняя ошибка сервера.</response>
        [HttpGet]
        [Route("pending/count")]
        [ProducesResponseType(200)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<HandlerResult<int>>> CountPendingAsync()
        {
            // The pending count is limited to the storages listed in CurrentUser.Manageable. No
            // separate claim check runs in this action, because that list already defines the
            // scope.
            var storageIds = CurrentUser.Manageable;
            var count = await _savingBl.CountPending(storageIds);
            return Ok(HandlerResult<int>.Success(count));
        }

        /// <summary>
        /// Получение истории событий контейнера
        /// </summary>
        /// <param name="id">Идентификатор источника</param>
        /// <returns>Результат выполнения операции</returns>
        /// <response code="200">Поиск завершен успешно</response>
        /// <response code="400">Ошибка в фильтрах поиска</response>
        /// <response code="500">Внутренняя ошибка сервера</response>
        [HttpGet]
        [Route("{id}/history")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<HandlerResult<DocumentHistory>>> GetHistoryAsync(Guid id)
        {
            // Looked up as a read operation. The Read claim on the owning storage is enough to see
            // the container's event history.
            var storage = await _formValidationBl
                .GetStorageQuickLookOrDefaultAsync(id, isWriteOperation: false);
            if (!RequireStorageClaim(storage, Enums.Policys.ClaimEnum.Read, out var fail))
                return fail;

            var history = await _docSearchBl.GetDocumentHistory(id);
            return Ok(HandlerResult<DocumentHistory>.Success(history));
        }

		/// <summary>
        /// Получение статуса контейнера
        /// </summary>
        /// <param name="id">Идентификатор контейнера</param>
        /// <returns>Результат выполнения операции.</returns>
        /// <response code="200">Статус успешно получен.</response>
        /// <response code="404">Запрашиваемый контейнер не существует.</response>
        /// <response code="500">Внутренняя ошибка сервера.</response>
        [HttpGet]
        [Route("{id}/status")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<HandlerResult<ContainerStatus>>> GetContainerStatusAsync(Guid id)
        {
            // Same read-only lookup and Read claim as the history endpoint. Status is only fetched
            // once access is confirmed.
            var storage = await _formValidationBl
                .GetStorageQuickLookOrDefaultAsync(id, isWriteOperation: false);
            if (!RequireStorageClaim(storage, Enums.Policys.ClaimEnum.Read, out var fail))
                return fail;

            var status = await _docSearchBl.GetContainerStatusAsync(id);
            return Ok(HandlerResult<ContainerStatus>.Success(status));
        }

		/// <summary>
        /// Получения контейнера по идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор контейнера</param>
        /// <returns>Результат выполнения операции</returns>
        /// <response code="200">Поиск завершен успешно</response>
        /// <response code="400">Ошибка в фильтрах поиска</response>
        /// <response code="500">Внутренняя ошибка сервера</response>
        [HttpGet]
        [Route("{id}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<HandlerResult<Container>>> GetContainerAsync(Guid id)
        {
            // Uses the container-level guard with the Download claim, which also receives the
            // container id, rather than the storage-only guard used by status and history.
            var storage = await _formValidationBl
                .GetStorageQuickLookOrDefaultAsync(id, isWriteOperation: false);
            if (!RequireContainerClaim(id, storage, Enums.Policys.ClaimEnum.Download, out var fail))
                return fail;

            var container = await _docSearchBl.GetContainerAsync(id);
            // Signatures and hashes are cleared before the container is returned, so this endpoint
            // sends only the remaining data. The null-forgiving operator lets null be assigned to
            // the non-nullable properties.
            container.Signatures = null!;
            container.Hashes = null!;
            return Ok(HandlerResult<Container>.Success(container));
        }

		/// <summary>
		/// Поиск контейнеров по метаданным.
		/// </summary>
		/// <param name="request">Поисковый запрос.</param>
		/// <returns>Результат выполнения.</returns>
		/// <response code="200">Операция выполнена успешно.</response>
		/// <response code="400">Параметры запроса не заполнены.</response>
		/// <response code="404">Базового объекта в фильтрах поиска не существует.</response>
		/// <response code="500">Внутренняя ошибка сервера.</response>
		[HttpPost("search/metadata")]
        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<ActionResult<HandlerResult<ContainerSearchMetadataResponseApi>>> GetContainersAsync(ContainerSearchMetadataRequestApi request)
        {
            // Both key and value must be non-empty. Either being null or "" returns 400 before the
            // repository is queried.
            if (string.IsNullOrEmpty(request.Key))
            {
                return BadRequest(HandlerResult.Failure("ParameterEmpty", "Параметр \"key\" не может быть пустым."));
            }

            if (string.IsNullOrEmpty(request.Value))
            {
                return BadRequest(HandlerResult.Failure("ParameterEmpty", "Параметр \"value\" не может быть пустым."));
            }

            // The repository query is not scoped to the caller's storages. Access filtering
            // happens afterwards, in memory.
            var result = await _containers.GetByMetadataAsync(request.Key, request.Value);

            // Superusers receive every match unfiltered. The HandlerResult is returned directly
            // and is converted implicitly to the action's ActionResult type.
            if (CurrentUser.IsSuperUser)
            {
                return HandlerResult.Success(new ContainerSearchMetadataResponseApi
                {
                    Containers = result
                });
            }

            // For other users, each match is kept only if they hold Read or Manage on that
            // container's StorageId. Matches in other storages are dropped silently instead of
            // causing 403 or 404.
            return HandlerResult.Success(new ContainerSearchMetadataResponseApi
            {
                Containers = result.Where(x => CurrentUser.HasClaim(x!.StorageId, Enums.Policys.ClaimEnum.Read) ||
                                               CurrentUser.HasClaim(x!.StorageId, Enums.Policys.ClaimEnum.Manage))
                                   .ToList()
            });
        }

        /// <summary>
		/// Добавление метаданных в контейнер.
		/// </summary>
		/// <param name="request">Запрос на добавление метаданных.</param>
		/// <returns>Результат выполнения.</returns>
		/// <response code="204">Операция выполнена успешно.</response>
		/// <response code="400">Параметры запроса не заполнены.</response>
		/// <response code="403">Базового объекта в фильтрах поиска не существует.</response>
		/// <response code="404">Базового объекта в фильтрах поиска не существует.</response>
		/// <response code="500">Внутренняя ошибка сервера.</response>
		[HttpPost("metadata")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<ActionResult> AddContainerMetadataAsync(ContainerMetadataAddRequestApi request)
        {
            // Adding metadata counts as a write operation and needs the Edit claim on the
            // container's storage. The guard's result is returned as-is on refusal.
            var storage = await _formValidationBl
                .GetStorageQuickLookOrDefaultAsync(request.ContainerId, isWriteOperation: true);
            if (!RequireStorageClaim(storage, Enums.Policys.ClaimEnum.Edit, out var fail))
                return fail;

            // Keys are unique per container. A second add with an existing key gets 400
            // MetadataAlreadyExists instead of overwriting, and updates must go through the PUT
            // endpoint.
            if (await _containers.ExistsMetadataAsync(request.ContainerId, request.Key))
            {
                return BadRequest(HandlerResult.Failure("MetadataAlreadyExists", "Metadata entry already exists."));
            }

            await _containers.AddMetadataAsync(request.Key, request.Value, request.ContainerId);
            // A history entry follows each successful add. The doubled braces in the interpolated
            // string produce literal braces: key "a" and value "b" give the text Добавлены
            // метаданные {"a": "b"}.
            await _containers.AddContainerHistoryAsync(
                containerId: request.ContainerId,
                sourceSystemId: CurrentUser.SourceSystem?.Id,
                action: "Добавление метаданных",
                actionDetails: $"Добавлены метаданные {{\"{request.Key}\": \"{request.Value}\"}}.");

            // Success returns 204 with no body; the new entry can be read back through the
            // container endpoints.
            return NoContent();
        }

        /// <summary>
		/// Изменение метаданных в контейнере.
		/// </summary>
		/// <param name="request">Запрос.</param>
		/// <returns>Результат выполнения.</returns>
		/// <response code="204">Операция выполнена успешно.</response>
		/// <response code="400">Параметры запроса не заполнены.</response>
		/// <response code="403">Базового объекта в фильтрах поиска не существует.</response>
		/// <response code="404">Базового объекта в фильтрах поиска не существует.</response>
		/// <response code="500">Внутренняя ошибка сервера.</response>
		[HttpPut("metadata")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<ActionResult> UpdateContainerMetadataAsync(ContainerMetadataUpdateRequestApi request)
        {
            // Updating metadata uses the same write-operation lookup and Edit claim as adding it.
            var storage = await _formValidationBl
                .GetStorageQuickLookOrDefaultAsync(request.ContainerId, isWriteOperation: true);
            if (!RequireStorageClaim(storage, Enums.Policys.ClaimEnum.Edit, out var fail))
                return fail;

            // Unlike add, update needs the key to exist already; a missing key returns 404
            // MetadataNotFound.
            if (!await _containers.ExistsMetadataAsync(request.ContainerId, request.Key))
            {
                return NotFound(HandlerResult.Failure("MetadataNotFound", "Metadata not found."));
            }

            // The container is read before the update so the old value is still present for the
            // history text. Reading it afterwards would record the new value twice. The existence
            // check above keeps the Metadata indexer from failing on a missing key.
            var container = await _containers.GetContainerOrDefaultAsync(request.ContainerId);
            await _containers.UpdateMetadataAsync(request.Key, request.Value, request.ContainerId);
            // For key "k" changed from "1" to "2", the detail reads: Значение по ключу "k"
            // изменено с "1" на "2".
            await _containers.AddContainerHistoryAsync(
                containerId: request.ContainerId,
                sourceSystemId: CurrentUser.SourceSystem?.Id,
                action: "Изменение метаданных",
                actionDetails: $"Значение по ключу \"{request.Key}\" изменено с " +
                               $"\"{container!.Metadata[request.Key]}\" на \"{request.Value}\".");

            return NoContent();
        }

        /// <summary>
		/// Удаление метаданных из контейнера.
		/// </summary>
		/// <param name="request">Запрос.</param>
		/// <returns>Результат выполнения.</returns>
		/// <response code="204">Операция выполнена успешно.</response>
		/// <response code="400">Параметры запроса не заполнены.</response>
		/// <response code="403">Базового объекта в фильтрах поиска не существует.</response>
		/// <response code="404">Базового объекта в фильтрах поиска не существует.</response>
		/// <response code="500">Внутренняя ошибка сервера.</response>
		[HttpDelete("metadata")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        public async Task<ActionResult> DeleteContainerMetadataAsync(ContainerMetadataDeleteRequestApi request)
        {
            // Deleting metadata needs the same Edit claim as adding and updating it.
            var storage = await _formValidationBl
                .GetStorageQuickLookOrDefaultAsync(request.ContainerId, isWriteOperation: true);
            if (!RequireStorageClaim(storage, Enums.Policys.ClaimEnum.Edit, out var fail))
                return fail;

            if (!await _containers.ExistsMetadataAsync(request.ContainerId, request.Key))
            {
                return NotFound(HandlerResult.Failure("MetadataNotFound", "Metadata not found."));
            }

            // Read before the delete because the removed value is only available from the
            // container as it was before that call.
            var container = await _containers.GetContainerOrDefaultAsync(request.ContainerId);
            await _containers.DeleteMetadataAsync(request.Key, request.ContainerId);
            // The history records both the removed key and its last value, e.g. key "a" with value
            // "b" gives Удалены метаданные {"a": "b"}.
            await _containers.AddContainerHistoryAsync(
                containerId: request.ContainerId,
                sourceSystemId: CurrentUser.SourceSystem?.Id,
                action: "Удаление метаданных",
                actionDetails: $"Удалены метаданные {{\"{request.Key}\": \"{container!.Metadata[request.Key]}\"}}.");

            return NoContent();
        }

		/// <summary>
        /// Добавление нового контейнера.
        /// </summary>
        /// <param name="request">Обрабатываемый запрос.</param>
        /// <returns>Результат выполнения операции.</returns>
        /// <response code="201">Контейнер создан успешно.</response>
        /// <response code="400">Ошибка валидации входных данных</response>
        /// <response code="500">Внутренняя ошибка сервера.</response>
        [HttpPost]
        [Route("content")]
        [ProducesResponseType(201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [LoggingFilterFactory(EventType.Creation)]
        public async Task<ActionResult<HandlerResult<Guid>>> CreateContainerAsync(
            [FromForm] CreateContainerFileRequest request)
        {
            // The guards run in a fixed order: licence, then not a superuser, then the optional
            // Archive CA checks, then the storage Write claim. The first failure wins.
            if (!RequireLicense(out var fail))
                return fail;
            if (!RequireNoSuperUser(out fail))
                return fail;

            // The CA subsystem and the plugin are checked only when the request asks for the
            // Archive CA; otherwise the plugin name is ignored.
            if (request.UseArchiveCa)
            {
                // Проверка на то, что Архив УЦ доступен.
                if (!RequireArchiveCa(out fail))
                    return fail;

                // Проверка на то, что плагин хранения является валидным и подходит для записи.
                if (!RequireArchiveCaPlugins(request.ArchiveCaPluginName, out fail))
                    return fail;
            }
            // Here the lookup is by the target storage id taken from the request, since no
            // container exists yet.
            var storage = await _formValidationBl
                .GetStorageQuickLookOrDefaultAsync(request.StorageId);
            if (!RequireStorageClaim(storage, Enums.Policys.ClaimEnum.Write, out fail))
                return fail;

            var container = request.ToDomainObject();
            // content[n-1] = fileContent, where n-1 = content.Count - 1
            (var documents, var signatures) = Detach(container, out fail);
            // A non-null fail means Detach found no signatures at all, and its 400 is returned
            // as-is.
            if (fail != null)
                return fail;

            // The last element of documents is always the original content. Detach appends copies
            // of its last document, or fills the list entirely with the content, so Content stays
            // the document the signatures cover.
            container.Content = documents!.Last();
            container.Documents = documents!;
            container.Signatures = signatures!;

            // The MIME type is worked out from the content bytes. A null or blank result is stored
            // as null, as the comment below explains.
            var mimeType = _mimeTypeResolver.GetMimeTypeOrDefault(container.Content);
            // Если не определен, то попытка сохранить строку нарушит ограничение.
            container.DocumentType = !string.IsNullOrWhiteSpace(mimeType) ? mimeType : null;

            // Every signature must be CAdES before the pairs are checked together; one bad
            // signature rejects the whole request.
            var isCades = await _formValidationBl.IsCades(signatures!);
            if (!isCades)
                return BadRequest(HandlerResult.Failure("SignatureNotCades", "Одна или несколько подписей не соответствуют формату CAdES."));
            // The parallel lists from Detach are passed together, index for index, so the check
            // receives each signature alongside its document.
            var isValidParams = await _formValidationBl.IsContainerValid(signatures!, documents!);
            if (!isValidParams)
                return BadRequest(HandlerResult.Failure("DocumentInvalidFormat", "Некорректный формат CMS-подписи."));

            // Saving happens only after every check passes. The returned id is needed both for the
            // queue message and for the Location header.
            var containerId = await _savingBl.SaveContainerAsync(container, CurrentUser.SourceSystem!.Id);

            if (request.UseArchiveCa)
            {
                // The queued request carries the new container id, the content and the chosen
                // plugin name, which may be blank when no plugin was named.
                var documentSaveRequest = new SaveDocumentRequest(containerId, container.Content, request.ArchiveCaPluginName);
                await _documentQueueService.SendAsync(new SaveDocumentRequestQueueMessage(documentSaveRequest));
            }

            // The Location URI is the encoded request URL plus "/" plus the id, so a POST to
            // .../content points at .../content/{id}.
            var uri = new Uri(Request.GetEncodedUrl() + "/" + containerId.ToString());
            return Created(uri, HandlerResult<Guid>.Success(containerId));
        }

		/// <summary>
        /// Добавление нового контейнера из хэша.
        /// </summary>
        /// <param name="request">Обрабатываемый запрос.</param>
        /// <returns>Результат выполнения операции.</returns>
        /// <response code="201">Контейнер создан успешно.</response>
        /// <response code="400">Ошибка валидации входных данных</response>
        /// <response code="500">Внутренняя ошибка сервера.</response>
        [HttpPost]
        [Route("hash")]
        [ProducesResponseType(201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500)]
        [LoggingFilterFactory(EventType.Creation)]
        public async Task<ActionResult<HandlerResult<Guid>>> CreateContainerWithHashAsync(
            [FromForm] CreateDocumentFromHashRequest request)
        {
            // Same licence and superuser guards as content creation, applied before the target
            // storage is looked up.
            if (!RequireLicense(out var fail))
                return fail;
            if (!RequireNoSuperUser(out fail))
                return fail;

            var storage = await _formValidationBl
                .GetStorageQuickLookOrDefaultAsync(request.StorageId);
            if (!RequireStorageClaim(storage, Enums.Policys.ClaimEnum.Write, out fail))
                return fail;

            // Each uploaded signature file is read fully into a byte array. The using declaration
            // disposes each stream right after it is read.
            var signatures = request.Signs.Select(x =>
            {
                using var stream = x.OpenReadStream();
                return stream.GetBytesFromStream();
            }).ToList();

            // The CAdES check runs before the hash is parsed, so a bad signature gives
            // SignatureNotCades even when the hash string is also malformed.
            var isCades = await _formValidationBl.IsCades(signatures);
            if (!isCades)
                return BadRequest(HandlerResult.Failure("SignatureNotCades", "Одна или несколько подписей не соответствуют формату CAdES."));

            // The supplied document hash is parsed once; a malformed value gives 400
            // DocumentInvalidHashFormat before any signature is inspected.
            var hashString = HashString.Create(request.DocumentHash);
            if (hashString.IsErr)
                return BadRequest(HandlerResult.Failure("DocumentInvalidHashFormat", "Неверный формат хэша."));

            foreach (var signature in signatures)
            {
                // Extraction returns one result per entry found in the signature. A failure of the
                // whole extraction is reported as SignatureNotCades.
                var extractedHash = CryptoHelper.GetSignedDocumentHash(signature);
                if (extractedHash.IsErr)
                    return BadRequest(HandlerResult.Failure("SignatureNotCades", "Одна или несколько подписей не соответствуют формату CAdES."));

                foreach (var item in extractedHash.Value)
                {
                    if (item.IsErr)
                    {
                        // Each error kind maps to a 400. NotRightFormat shares the
                        // SignatureNotCades code with NotCades, and any unlisted value throws
                        // UnreachableException.
                        return item.Error switch
                        {
                            CryptoHelper.HashExtractionError.NotFound =>
                                BadRequest(HandlerResult.Failure("SignatureHashNotFound",
									"В подписи не найдено значение хэш-суммы подписанного документа. " +
									"Скорее всего, подпись не соответствует стандарту CAdES.")),
                            CryptoHelper.HashExtractionError.NotCades =>
                                BadRequest(HandlerResult.Failure("SignatureNotCades",
									"Одна или несколько подписей не соответствуют формату CAdES.")),
                            CryptoHelper.HashExtractionError.NotRightFormat =>
                                BadRequest(HandlerResult.Failure("SignatureNotCades",
									"Одна или несколько подписей не соответствуют формату CAdES.")),
                            _ => throw new UnreachableException(),

                        };
                    }
                    var hash = item.Value;
                    // Every hash found in every signature must equal the supplied hash. One
                    // mismatch anywhere rejects the whole request with DocumentInvalidHash.
                    if (hashString.Value != hash)
                    {
                        return BadRequest(HandlerResult.Failure("DocumentInvalidHash",
							"Неверное значение хэш-суммы подписанного документа."));
                    }
                }
            }

            // Saving runs only once all signatures agree with the hash. The domain request and the
            // current user are passed, not the byte arrays read above.
            var id = await _savingBl.SaveIncomeHashAsync(
                request.ToDomainObject(), CurrentUser.ToDomainObject())!;
            return Created(new Uri(Request.GetEncodedUrl() + "/" + id),
                HandlerResult<Guid>.Success(id));
        }

		/// <summary>
        /// Обновление контейнера.
        /// </summary>
        /// <param name="id">Идентификатор контейнера.</param>
        /// <param name="request">Запрос на обновление контейнера.</param>
        /// <returns>Результат выполнения.</returns>
        /// <response code="204">Операция выполнена успешно.</response>
        /// <response code="403">Базового объекта в фильтрах поиска не существует.</response>
        /// <response code="404">Базового объекта в фильтрах поиска не существует.</response>
        /// <response code="500">Внутренняя ошибка сервера.</response>
        [HttpPut]
        [Route("content/{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [LoggingFilterFactory(EventType.Editing)]
        public async Task<ActionResult<HandlerResult<bool>>> UpdateContainerAsync(Guid id, [FromForm] UpdateContainerRequest request)
        {
            // Updating the container is a write operation gated by the Edit claim on its storage.
            var storage = await _formValidationBl.GetStorageQuickLookOrDefaultAsync(id, isWriteOperation: true);
            if (!RequireStorageClaim(storage, Enums.Policys.ClaimEnum.Edit, out var fail))
                return fail;

            // Surrounding whitespace is trimmed from the name and the structure name, so "  Report
            // " is stored as "Report". Null stays null.
            request.Name = request.Name?.Trim();
            request.StructureName = request.StructureName?.Trim();

            // The caller's source-system id is passed on, or null when there is none, so the
            // saving logic can attribute the change.
            await _savingBl.UpdateDocumentAsync(id, request.ToDomainObject(), CurrentUser.SourceSystem?.Id!);
            return NoContent();
        }

		/// <summary>
        /// Удаление контейнера.
        /// </summary>
        /// <param name="id">Идентификатор контейнера для удаления.</param>
        /// <returns>Результат выполнения операции.</returns>
        /// <response code="204">Контейнер удален успешно.</response>
        /// <response code="404">Удаляемый контейнер не существует.</response>
        /// <response code="500">Внутренняя ошибка сервера.</response>
        [HttpDelete]
        [Route("{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500)]
        [LoggingFilterFactory(EventType.Deletion)]
        public async Task<ActionResult> DeleteContainerAsync(Guid id)
        {
            // Deletion uses the container-level guard with the Delete claim, like
            // GetContainerAsync, rather than the storage-only guard.
            var storage = await _formValidationBl
                .GetStorageQuickLookOrDefaultAsync(id, isWriteOperation: true);
            if (!RequireContainerClaim(id, storage, Enums.Policys.ClaimEnum.Delete, out var fail))
                return fail;

            await _savingBl.DeleteAsync(id, CurrentUser.SourceSystem?.Id!);
            return NoContent();
        }

        /// <summary>
        /// Binds this controller's logger and TController to the shared extension check, so actions
        /// pass only the storage, the claim and the out parameter.
        /// </summary>
        protected bool RequireStorageClaim(StorageQuickLook? storage, Enums.Policys.ClaimEnum claim, out ActionResult fail)
        {
            return this.RequireStorageClaim<TController>(_logger, storage, claim, out fail);
        }

        /// <summary>
        /// Wraps the Manage-level storage check the same way. It is protected, so deriving
        /// controllers can use it without access to the logger.
        /// </summary>
        protected bool RequireStorageManageable(StorageQuickLook? storage, out ActionResult fail)
        {
            return this.RequireStorageManageable<TController>(_logger, storage, out fail);
        }

        /// <summary>
        /// Container-level variant: it also passes the container id, which the storage-only guard
        /// does not receive.
        /// </summary>
        protected bool RequireContainerClaim(Guid containerId, StorageQuickLook? storage, Enums.Policys.ClaimEnum claim, out ActionResult fail)
        {
            return this.RequireContainerClaim<TController>(_logger, containerId, storage, claim, out fail);
        }

        /// <summary>
        /// Проверка наличия действующей лицензии.
        /// </summary>
        protected bool RequireLicense(out ActionResult fail)
        {
            // Either a valid API licence or a valid general licence is enough; only when both
            // checks fail is the request refused.
            if (_apiLicenseManager.CheckLicense() || _generalLicenseManager.CheckLicense())
            {
                // On success fail is null. Callers must test the return value first and only
                // return fail when it is false.
                fail = null!;
                return true;
            }

            fail = BadRequest(HandlerResult.Failure("LicenseError", "Лицензия не введена или недействительна."));
            // Details for the log come from the API licence when one has been entered, otherwise
            // from the general licence.
            var info = _apiLicenseManager.IsEntered()
                ? _apiLicenseManager.GetLicenseAdditionalInfo()
                : _generalLicenseManager.GetLicenseAdditionalInfo();
            _logger.LogError("Лицензия недействительна. Подробности: {info}.", info);
            return false;
        }

        /// <summary>
        /// Проверка доступности подсистемы Архив УЦ.
        /// </summary>
        protected bool RequireArchiveCa(out ActionResult fail)
        {
            // A disabled CA subsystem is reported before the licence, so the CA licence manager is
            // never touched while the option is off.
            if (!_archiveCaOptions.UseArchiveCa)
            {
                fail = BadRequest(HandlerResult.Failure("CaNotAvailable", "Подсистема Архив УЦ не активна."));
                return false;
            }

            if (!_caLicenseManager!.CheckLicense())
            {
                fail = BadRequest(HandlerResult.Failure("LicenseError", "Лицензия не введена или недействительна."));
                return false;
            }

            fail = null!;
            return true;
        }

        /// <summary>
        /// Проверка того, что плагин хранения существует и доступен для записи.
        /// </summary>
        protected bool RequireArchiveCaPlugins(string? pluginName, out ActionResult fail)
        {
            // A null, empty or whitespace plugin name skips both checks and succeeds, leaving
            // storage selection to whatever reads the queued request.
            if (!string.IsNullOrWhiteSpace(pluginName))
            {
                var configuration = _documentStoragePluginProvider.GetConfigurationOrDefault(pluginName);
                if (configuration == null)
                {
                    _logger.LogError("Unable to find plugin \"{@pluginName}\".", pluginName);
                    fail = BadRequest(HandlerResult.Failure("PluginNotFound", "Запрашиваемый плагин не найден."));
                    return false;
                }

                // A plugin that exists but is configured read-only is refused, because the CA flow
                // will write the document through it.
                if (configuration.ReadOnly)
                {
                    _logger.LogError("Unable to write to read-only plugin \"{@pluginName}\".", pluginName);
                    fail = BadRequest(HandlerResult.Failure("PluginIsReadOnly", "Запрашиваемый плагин доступен только для чтения."));
                    return false;
                }
            }

            // Logged on every successful return, including the one where no plugin name was given.
            _logger.LogDebug("Successfully loaded plugin \"{@pluginName}\".", pluginName);
            fail = null!;
            return true;
        }

        /// <summary>
        /// Разделение содержимого контейнера на документы и подписи.
        /// </summary>
        protected (List<byte[]>?, List<byte[]>?) Detach(Container container, out ActionResult fail)
        {
            // The content is split by the validation logic first. A null documents list means the
            // content carried no embedded signatures and is treated as the raw document.
            var (documents, signatures) = _formValidationBl.Detach(container.Content);

            if (documents == null)
            {
                // With nothing embedded and no separately uploaded signatures, there is nothing to
                // verify, so the request fails with 400 SignaturesNotFound.
                if (container.Signatures.Count == 0)
                {
                    _logger.LogError("В запросе не найдены подписи.");
                    fail = BadRequest(HandlerResult.Failure("SignaturesNotFound", "В запросе отсутствуют подписи."));
                    return (null, null);
                }

                // Each uploaded signature is paired with the whole content, so two signatures give
                // documents [content, content] and signatures [s1, s2].
                signatures = container.Signatures;
                documents = new List<byte[]>();
                foreach (var _ in signatures)
                {
                    documents.Add(container.Content);
                }

                fail = null!;
                return (documents, signatures);
            }

            // Otherwise uploaded signatures are appended after the embedded ones, each paired with
            // the last detached document. With documents [d1], signatures [e1] and uploads s1 and
            // s2, the result is documents [d1, d1, d1] and signatures [e1, s1, s2], all three d1
            // entries being the same array.
            var lastDocument = documents.Last();
            foreach (var signature in container.Signatures)
            {
                documents.Add(lastDocument);
                signatures!.Add(signature);
            }

            fail = null!;
            return (documents, signatures);
        }

        /// <summary>
        /// Модель ответа на поиск контейнеров по метаданным.
        /// </summary>
        public class ContainerSearchMetadataResponseApi
        {
            /// <summary>
            /// The required modifier makes each construction set Containers, as both return paths
            /// of the metadata search do. The list is serialized under the name "containers".
            /// </summary>
            [JsonPropertyName("containers")]
            required public List<ContainerMetadataView> Containers { get; set; }
        }

        /// <summary>
        /// Модель запроса на поиск контейнеров по ключу и значению метаданных.
        /// </summary>
        public class ContainerSearchMetadataRequestApi
        {
            /// <summary>
            /// Ключ.
            /// </summary>
            [JsonPropertyName("key")]
            public string? Key { get; set; }

            /// <summary>
            /// Значение.
            /// </summary>
            [JsonPropertyName("value")]
            public string? Value { get; set; }
        }

        /// <summary>
        /// Модель запроса на добавление метаданных.
        /// </summary>
        public class ContainerMetadataAddRequestApi
        {
            /// <summary>
            /// Идентификатор контейнера.
            /// </summary>
            [JsonPropertyName("containerId")]
            public Guid ContainerId { get; set; }

            /// <summary>
            /// Ключ.
            /// </summary>
            [JsonPropertyName("key")]
            public string Key { get; set; }

            /// <summary>
            /// Значение.
            /// </summary>
            [JsonPropertyName("value")]
            public string Value { get; set; }
        }

        /// <summary>
        /// Модель запроса на обновление метаданных.
        /// </summary>
        public class ContainerMetadataUpdateRequestApi
        {
            /// <summary>
            /// Идентификатор контейнера.
            /// </summary>
            [JsonPropertyName("containerId")]
            public Guid ContainerId { get; set; }

            /// <summary>
            /// Ключ.
            /// </summary>
            [JsonPropertyName("key")]
            public string Key { get; set; }

            /// <summary>
            /// Значение.
            /// </summary>
            [JsonPropertyName("value")]
            public string Value { get; set; }
        }

        /// <summary>
        /// Модель запроса на удаление метаданных.
        /// </summary>
        public class ContainerMetadataDeleteRequestApi
        {
            /// <summary>
            /// Идентификатор контейнера.
            /// </summary>
            [JsonPropertyName("containerId")]
            public Guid ContainerId { get; set; }

            /// <summary>
            /// Ключ.
            /// </summary>
            [JsonPropertyName("key")]
            public string Key { get; set; }
        }
    }
}
