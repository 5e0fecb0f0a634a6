/*
 * Serves an admin HTTP API under api/user for storages, source systems, superusers and superuser
 * notifications, reading and writing through the user, notification and container repositories.
 * Every action starts from CurrentUser, which comes from the base class: superusers reach
 * everything, and other callers are limited to the storage ids in CurrentUser.Manageable, getting
 * Forbid, NotFound or an empty result otherwise. Write actions run their checks in a fixed order
 * (permissions, existence through the form validation layer, claim normalization and validity,
 * certificate parsing, thumbprint uniqueness, notification URL), then trim the name, map the
 * request to a domain object and call the repository. Certificates arrive as base64 text, and the
 * private helpers turn decode failures into null and then into a ready BadRequest result.
 * Responses are wrapped in HandlerResult success or failure envelopes.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Archive.BE;
using Archive.BE.Auth;
using Archive.BL.FormValidationLogic;
using Archive.DAL;
using Archive.DAL.DocumentRepository;
using Archive.DAL.UsersRepository;
using Archive.Enums.Logs;
using Archive.Enums.Policys;
using Archive.Helpers;
using Archive.Web.Common.Attributes;
using Archive.Web.Common.Base;
using Archive.Web.Model.BaseWebModels;
using Archive.Web.Model.Extensions;
using Archive.Web.Model.Models.UserModel;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace Archive.AdminApi.Controllers;

/// <summary>
/// Контроллер пользователей.
/// </summary>
[ApiController]
[Route("api/user")]
public class UserController : BaseUserController
{
    private readonly IFormValidationBl _formValidationBl;
    /// <summary>
    /// Writes the error entries for refused access attempts, separate from the structured action
    /// logger below.
    /// </summary>
    private readonly ILogger<UserController> _legacyLogger;
    /// <summary>
    /// Writes the action begin/end entries keyed by the request's TraceIdentifier, plus debug
    /// timing for storage creation.
    /// </summary>
    private readonly UserControllerLogger _logger;
    private readonly INotificationRepository _notifications;
    private readonly IUserRepository _users;
    /// <summary>
    /// The same accessor that is passed to the base class, kept here to read
    /// HttpContext.TraceIdentifier for the action log entries.
    /// </summary>
    private readonly IHttpContextAccessor _context;
    private readonly IContainerRepository _containers;

    /// <inheritdoc />
    public UserController(IHttpContextAccessor contextAccessor, IFormValidationBl formValidationBl,
        ILogger<UserController> archiveLogger, UserControllerLogger logger, INotificationRepository notifications,
        IUserRepository users, IContainerRepository containers) : base(contextAccessor)
    {
        _formValidationBl = formValidationBl;
        _legacyLogger = archiveLogger;
        _notifications = notifications;
        _users = users;
        _logger = logger;
        _context = contextAccessor;
        _containers = containers;
    }

    /// <summary>
    ///     Получить хранилища текущего пользователя.
    /// </summary>
    /// <returns>Результат выполнения.</returns>
    [HttpGet]
    [Route("storages")]
    public async Task<ActionResult<HandlerResult<List<StorageQuickLook>>>> GetStoragesAsync()
    {
        // Если это не суперпользователь, то нужно добавить только управляемые хранилища.
        if (!CurrentUser.IsSuperUser)
            return Ok(HandlerResult<List<StorageQuickLook>>.Success(CurrentUser.Storages));

        // Only superusers reach the repository. Other callers were already answered from
        // CurrentUser.Storages above, with no database call.
        var storages = await _users.GetStoragesAsync();

        return Ok(HandlerResult<List<StorageQuickLook>>.Success(storages));
    }

    /// <summary>
    ///     Получить информацию о хранилище.
    /// </summary>
    /// <param name="id">Уникальный идентификатор хранилища.</param>
    /// <returns>Результат выполнения.</returns>
    [HttpGet]
    [Route("storage/{id}")]
    public async Task<ActionResult<HandlerResult<StorageApiResponse>>> GetStorageAsync(
        [Required(AllowEmptyStrings = false, ErrorMessage = "Отсутствует идентификатор информационной системы.")]
        int id)
    {
        // Captured once so that every certificate status in the response is measured against the
        // same instant, not one that drifts while source systems load.
        var now = DateTimeOffset.Now;

        // Если это не суперпользователь и хранилище является недоступным для данного пользователя.
        if (!CurrentUser.IsSuperUser && !CurrentUser.Manageable.Contains(id))
        {
            // The source system id is read with ?. so a caller without a source system is logged
            // as null instead of failing. The permission check runs before the existence check, so
            // an unauthorized caller gets 403 even for an id that does not exist.
            _legacyLogger.LogError("Попытка несанкционированного доступа к хранилищу с идентификатором {@storageId}. Идентификатор пользователя: {@userId}.", id, CurrentUser.SourceSystem?.Id);
            return Forbid();
        }

        if (!await _formValidationBl.ExistNotDeletedStoragesAsync(id))
            return NotFound(HandlerResult<Storage>.Failure("StorageDoesntExist", "Хранилище не существует или недоступно."));

        // The result is dereferenced with no null test; the existence check above is what stands
        // between this call and a missing storage.
        var domain = await _users.GetStorageOrDefaultAsync(id);

        // Each claim's source system is loaded by its own async lambda, and the second Select
        // blocks on .Result. Because the sequence is lazy, the loads happen one after another when
        // the ToList below enumerates it, and they happen only once, since nothing else enumerates
        // it.
        var sourceSystems = domain.SourceSystemClaims.Select(async x =>
        {
            var ss = await _users.GetSourceSystemOrDefaultAsync(x.SourceSystem.Id);
            return ss;
        }).Select(x => x.Result);

        // For each loaded source system, its claims are looked up again in
        // domain.SourceSystemClaims by matching id and sent as the enum's int values. For example,
        // a claim entry for source system 7 holding two claims becomes a list of those two ints
        // beside the id, name and certificate info of system 7.
        var response = new StorageApiResponse
        {
            Id = domain.Id,
            Name = domain.Name,
            SourceSystemClaims = sourceSystems.Select(x => new SourceSystemClaimsApiResponse
            {
                Claims = domain.SourceSystemClaims.FirstOrDefault(y => y.SourceSystem.Id == x.Id).Claims
                .Select(y => (int)y)
                .ToList(),
                SourceSystem = new SourceSystemQuickLookApiResponse
                {
                    Id = x.Id,
                    Name = x.Name,
                    Certificate = GetCertificateInfoApiResponse(x.Certificate, now)
                }
            }).ToList()
        };

        return Ok(HandlerResult<StorageApiResponse>.Success(response));
    }

    /// <summary>
    /// Pairs the certificate's expiration date, which may be null, with a status from
    /// GetUserCertificateStatus, sent as the enum's int value.
    /// </summary>
    private static CertificateInfoApiResponse GetCertificateInfoApiResponse(Certificate certificate, DateTimeOffset now)
    {
        var expiresOption = certificate.GetExpirationDate();

        return new CertificateInfoApiResponse
        {
            Expires = expiresOption,
            Status = (int)GetUserCertificateStatus(expiresOption, now)
        };
    }

    /// <summary>
    /// Cases are tested in a fixed order: no date gives Unknown, a date strictly before now gives
    /// Expired, less than one day remaining gives ExpiresSoon, and anything else gives Valid.
    /// </summary>
    private static UserCertificateStatusApiResponse GetUserCertificateStatus(DateTimeOffset? expiresOption,
        DateTimeOffset now)
    {
        // If the certificate has no known expiration date, its status is Unknown rather than
        // Valid.
        if (expiresOption.HasValue is false)
            return UserCertificateStatusApiResponse.Unknown;

        var expires = expiresOption.Value;

        if (expires < now)
            return UserCertificateStatusApiResponse.Expired;

        // A certificate within one day of expiring counts as ExpiresSoon. For example, one expiring
        // in 23 hours is ExpiresSoon, and one expiring in 25 hours is Valid. The expiry instant
        // itself, expires == now, still falls here and not under Expired.
        var expiredSoonTimeSpan = TimeSpan.FromDays(1);
        if (expires - now < expiredSoonTimeSpan)
            return UserCertificateStatusApiResponse.ExpiresSoon;

        return UserCertificateStatusApiResponse.Valid;
    }

    /// <summary>
    ///     Получить информацию об информационной системе текущего пользователя.
    /// </summary>
    /// <returns>Результат выполнения.</returns>
    [HttpGet]
    [Route("sourcesystem")]
    public async Task<ActionResult<HandlerResult<UserApiResponse>>> GetSourceSystemAsync()
    {
        // When the base-class check fails, it supplies the result to return. Only after it passes
        // is CurrentUser.SourceSystem read.
        if (!RequireNoSuperUser(out var fail)) return fail!;

        // Loads the caller's own source system by the id stored on CurrentUser, so no route id is
        // involved.
        var domain = await _users.GetSourceSystemOrDefaultAsync(CurrentUser.SourceSystem.Id);
        var sourceSystem = new UserApiResponse(domain);
        return Ok(HandlerResult<UserApiResponse>.Success(sourceSystem));
    }

    /// <summary>
    ///     Получить список информационных систем.
    /// </summary>
    /// <returns>Результат выполнения.</returns>
    [HttpGet]
    [Route("sourcesystems")]
    public async Task<ActionResult<HandlerResult<List<UserQuickLookApiResponse>>>> GetSourceSystemsAsync()
    {
        // CurrentUser.Manageable is passed whether or not the caller is a superuser. How that list
        // filters the result is decided in the repository.
        var list = await _users.GetSourceSystemsAsync(CurrentUser.Manageable);
        var response = list.Select(x => new UserQuickLookApiResponse(x)).ToList();
        return Ok(HandlerResult<List<UserQuickLookApiResponse>>.Success(response));
    }

    /// <summary>
    ///     Список уведомлений суперпользователя.
    /// </summary>
    /// <returns>Список уведомлений.</returns>
    [HttpGet]
    [Route("superuser/notifications")]
    public async Task<ActionResult<HandlerResult<List<NotificationApiResponse>>>> GetNotificationsAsync()
    {
        // Non-superusers get 200 with an empty list rather than 403, so the client can poll this
        // endpoint for any user.
        if (CurrentUser.IsSuperUser is false)
            return Ok(HandlerResult.Success(new List<NotificationApiResponse>()));

        // Notifications are fetched by the caller's SuperuserId, which is only meaningful once the
        // superuser check above has passed.
        var notifications = await _notifications.GetNotificationsAsync(CurrentUser.SuperuserId);

        return Ok(
            HandlerResult.Success(
                notifications
                    .Select(x =>
                    {
                        // Content is stored as a JSON string. Deserializing into object values
                        // yields JsonElement entries, a JSON null literal yields a null Data, and
                        // invalid JSON throws, which fails the whole request.
                        var notification = JsonSerializer.Deserialize<Dictionary<string, object>>(x.Content);
                        // Type is always SuperuserCreated whatever the content holds. Timestamps
                        // go out as Unix seconds, and Read stays null until the notification is
                        // marked.
                        return new NotificationApiResponse
                        {
                            Id = x.NotificationId,
                            Created = x.Created.ToUnixTimeSeconds(),
                            Type = (int)NotificationTypeApiResponse.SuperuserCreated,
                            Status = (int)x.Status,
                            Read = x.Read?.ToUnixTimeSeconds(),
                            Data = notification
                        };
                    })
                    .ToList()));
    }

    /// <summary>
    ///     Пометить уведомление как прочитанное.
    /// </summary>
    /// <param name="id">Идентификатор уведомления.</param>
    /// <returns></returns>
    [HttpPut]
    [Route("superuser/notifications/read/{id}")]
    public async Task<ActionResult> MarkNotificationAsReadAsync(int id)
    {
        // A non-superuser gets the same 404 as an unknown id, so the two cases cannot be told
        // apart from the response.
        if (CurrentUser.IsSuperUser is false)
            return NotFound(HandlerResult.Failure("NotificationNotFound", "Уведомление не найдено."));

        // The lookup is keyed by the caller's SuperuserId as well as the notification id, so an id
        // belonging to another superuser comes back null and ends in 404.
        var notification = await _notifications.GetNotificationOrDefaultAsync(CurrentUser.SuperuserId, id);

        if (notification == null)
            return NotFound(HandlerResult.Failure("NotificationNotFound", "Уведомление не найдено."));

        // UTC read time. MarkAsRead changes only the loaded entity, and nothing is stored until
        // Update runs on the next line.
        var read = DateTimeOffset.UtcNow;

        notification.MarkAsRead(read);

        await _notifications.Update(notification);

        return NoContent();
    }

    /// <summary>
    ///     Получение списка суперпользователей.
    /// </summary>
    /// <returns>Список суперпользователей.</returns>
    [HttpGet]
    [Route("superusers")]
    public async Task<ActionResult<HandlerResult<List<SuperuserApiResponse>>>> GetSuperusersAsync()
    {
        // Unlike the notification list, the superuser list refuses non-superusers outright with
        // 403.
        if (CurrentUser.IsSuperUser is false)
            return Forbid();

        var superusers = await _users.GetSuperusersAsync();

        // The thumbprint is read straight from each superuser's Certificate, so every returned
        // superuser carries one here.
        return Ok(
            HandlerResult.Success(
                superusers
                    .Select(x => new SuperuserApiResponse
                    {
                        Id = x.Id,
                        Name = x.Name,
                        Thumbprint = x.Certificate.Thumbprint
                    })
                    .ToList()));
    }

    /// <summary>
    ///     Получить информацию об информационной системе.
    /// </summary>
    /// <param name="id">Уникальный идентификатор информационной системы.</param>
    /// <returns>Результат выполнения.</returns>
    [HttpGet]
    [Route("sourcesystem/{id}")]
    public async Task<ActionResult<HandlerResult<UserApiResponse>>> GetSourceSystemAsync(
        [Required(AllowEmptyStrings = false, ErrorMessage = "Отсутствует идентификатор информационной системы.")]
        int id)
    {
        // One call checks both existence and whether the id is within CurrentUser.Manageable, so a
        // missing system and an unmanaged one get the same 404.
        if (!await _formValidationBl.ExistsNotDeletedSourceSystemAsync(id, CurrentUser.Manageable))
            return NotFound(HandlerResult<SourceSystem>.Failure("ISDoesntExist",
                "Информационная система не существует или недоступна."));

        var domain = await _users.GetSourceSystemOrDefaultAsync(id);
        var response = new UserApiResponse(domain);
        return Ok(HandlerResult<UserApiResponse>.Success(response));
    }

    /// <summary>
    ///     Создание хранилища.
    /// </summary>
    /// <param name="request">Объект запроса.</param>
    /// <returns>Результат выполнения.</returns>
    [HttpPost]
    [Route("storage")]
    public async Task<ActionResult<HandlerResult<int>>> CreateStorageAsync(
        [FromBody] StorageCreateApiRequest request, CancellationToken cancellationToken)
    {
        // The begin entry is written with the raw request before any check. Only the success path
        // reaches the end entries below, so refused or invalid requests log a begin with no end.
        _logger.InformationActionBegin(_context.HttpContext!.TraceIdentifier, EventType.CreateStorage, CurrentUser, request);
        using var _ = _logger.BeginFunctionScope(nameof(CreateStorageAsync));

        // Measures the whole action; the elapsed milliseconds go into the debug end entry.
        var sw = Stopwatch.StartNew();
        _logger.DebugFunctionBegin(nameof(CreateStorageAsync));
        _logger.DebugParameterReceived(nameof(request), request);

        // Если не суперпользователь и нет управляемых хранилищ - запретить добавлять хранилища.
        if (!CurrentUser.IsSuperUser && CurrentUser.Manageable.Count == 0)
        {
            // A non-superuser with no manageable storages cannot create one, because there would
            // be no storage the new one could be tied to through their rights.
            _legacyLogger.LogError("Попытка несанкционированного создания хранилища.Идентификатор пользователя: {userId}.", CurrentUser.SourceSystem.Id);
            return Forbid();
        }

        // A whitespace-only name is rejected before trimming, so the trim below never yields an
        // empty name. For example, "  Docs  " is stored as "Docs".
        if (string.IsNullOrWhiteSpace(request.Name))
            return BadRequest(HandlerResult.Failure("StorageNoName", "Отсутствует имя хранилища."));

        request.Name = request.Name.Trim();

        var storage = request.ToDomainObject();
        // A superuser creates the storage on its own. Any other caller creates it through
        // AddStorageWithUserAsync together with their own source system, and only that path takes
        // the cancellation token.
        var id = CurrentUser.IsSuperUser
            ? await _users.AddStorageAsync(storage)
            : await _users.AddStorageWithUserAsync(storage, CurrentUser.SourceSystem, cancellationToken);
        // The Location header is the encoded request URL plus the new id, for example
        // .../api/user/storage/15.
        var result = Created(new Uri(Request.GetEncodedUrl() + "/" + id), HandlerResult.Success(id));
        _logger.DebugFunctionEnd(nameof(CreateStorageAsync), sw.ElapsedMilliseconds);
        _logger.InformationActionEnd(_context.HttpContext!.TraceIdentifier, EventType.CreateStorage, CurrentUser);
        return result;
    }

    /// <summary>
    ///     Создание информационной системы.
    /// </summary>
    /// <param name="request">Объект запроса.</param>
    /// <returns>Результат выполнения.</returns>
    [HttpPost]
    [Route("sourcesystem")]
    [LoggingFilterFactory(EventType.CreateSourceSystem)]
    public async Task<ActionResult<HandlerResult<int>>> CreateSourceSystemAsync(
        [FromBody] UserCreateApiRequest request)
    {
        // Если нет добавляемых хранилищ - вернуть ошибку.
        if (request.StorageClaims == null || request.StorageClaims.Count == 0)
            return NotFound(HandlerResult<int>.Failure("StorageDoesntExist",
                "Хранилище не существует или недоступно."));

        // Если это не суперпользователь.
        if (!CurrentUser.IsSuperUser && (
                request.StorageClaims.Select(sc => sc.StorageId).Inside(CurrentUser.Manageable) is false ||
                request.StorageClaims.Any(sc => sc.Claims.Contains(ClaimEnum.SuperUser))))
        {
            // Reached when a non-superuser either asks for a storage that Inside reports is
            // outside CurrentUser.Manageable or asks for the SuperUser claim anywhere. An empty or
            // null claim list was already answered with 404 above, before this permission check.
            _legacyLogger.LogError("Попытка несанкционированного создания информационной системы. Идентификатор пользователя: {@userId}.", CurrentUser.SourceSystem?.Id);
            return Forbid();
        }

        // All requested storage ids are checked in a single call; one missing or deleted id fails
        // the whole request.
        if (await _formValidationBl.ExistNotDeletedStoragesAsync(request.StorageClaims.Select(sc => sc.StorageId).ToList()) is not true)
        { 
            return NotFound(HandlerResult<int>.Failure("StorageDoesntExist",
                "Хранилище не существует или недоступно."));
        }

        foreach (var storageClaims in request.StorageClaims)
        {
            // Runs on every entry before the validity check, so CheckStorageClaimsRequests sees
            // the normalized claim lists.
            storageClaims.MakeUnique();
        }

        if (CheckStorageClaimsRequests(request.StorageClaims) is false)
            return BadRequest(
                HandlerResult<object>.Failure("SourceSystemInvalidClaims", "Переданы некорректные права."));

        if (string.IsNullOrWhiteSpace(request.Certificate) is false)
        {
            // The certificate is optional. When it is present, its parsed raw bytes and thumbprint
            // replace whatever the client sent in CertificateRaw and Thumbprint; when it is
            // absent, the client's Thumbprint is used as given.
            if (TryParseCertificate(request.Certificate, out var certificate, out var fail) is false)
                return fail!;

            request.CertificateRaw = certificate!.Raw;
            request.Thumbprint = certificate!.Thumbprint;
        }

        // Uniqueness is checked against whichever thumbprint ended up on the request, parsed or
        // client-supplied.
        if (await _formValidationBl.ExistsThumbprint(request.Thumbprint) is true)
            return BadRequest(HandlerResult<object>.Failure("SourceSystemThumbprintAlreadyExists",
                "Отпечаток уже зарегистрирован в ValdeTra Архив."));

        // Only null skips URL validation here, so an empty string is still passed to ValidateUrl.
        // The update action skips empty strings as well.
        if (request.NotificationAddress != null && StringHelpers.ValidateUrl(request.NotificationAddress) is false)
            return BadRequest(HandlerResult<object>.Failure("InvalidUri", "Некорректный идентификатор ресурса."));

        // Trimmed just before mapping so the stored name carries no surrounding whitespace.
        request.Name = request.Name.Trim();

        var domain = request.ToDomainObject();
        var id = await _users.AddSourceSystemAsync(domain);

        // As in storage creation, the Location header is the request URL with the new id appended.
        var result = Created(new Uri(Request.GetEncodedUrl() + "/" + id), HandlerResult<int>.Success(id));
        return result;
    }

    /// <summary>
    ///     Редактирование информационной системы.
    /// </summary>
    /// <param name="id">Уникальный идентификатор информационной системы.</param>
    /// <param name="request">Объект запроса.</param>
    /// <returns>Результат выполнения.</returns>
    [HttpPut]
    [Route("sourcesystem/{id}")]
    [LoggingFilterFactory(EventType.UpdateSourceSystem)]
    public async Task<ActionResult> UpdateSourceSystemAsync(int id, [FromBody] UserUpdateApiRequest request)
    {
        // Если в запросе были изменения хранилищ.
        if (request.StorageClaims != null)
        {
            // This permission check runs only when the request carries claims. Here it comes
            // before the existence check, so an unauthorized claim change gets 403 even for an
            // unknown source system.
            if (!CurrentUser.IsSuperUser && (
                    request.StorageClaims.Select(sc => sc.StorageId).Inside(CurrentUser.Manageable) is false ||
                    request.StorageClaims.Any(sc => sc.Claims.Contains(ClaimEnum.SuperUser))))
            {
                _legacyLogger.LogError("Попытка несанкционированного изменения информационной системы с идентификатором {@ssId}. Идентификатор пользователя: {@userId}.", id, CurrentUser.SourceSystem?.Id);
                return Forbid();
            }
        }

        // Информационная система должна существовать и быть доступной пользователю.
        if (await _formValidationBl.ExistsNotDeletedSourceSystemAsync(id, CurrentUser.Manageable) is not true)
            return NotFound(HandlerResult<object>.Failure("ISDoesntExist",
                "Информационная система не существует или недоступна."));

        if (request.StorageClaims != null)
        {
            // Existence of storages is checked only after the source system itself has been found,
            // keeping the 404 codes in the same order as in creation.
            if (await _formValidationBl.ExistNotDeletedStoragesAsync(request.StorageClaims.Select(sc => sc.StorageId).ToList()) is not true)
                return NotFound(HandlerResult<object>.Failure("StorageDoesntExist", "Хранилище не существует или недоступно."));

            foreach (var item in request.StorageClaims)
            {
                // Duplicate claims are dropped in first-seen order, so a list naming the same
                // claim twice keeps one copy.
                item.Claims = item.Claims.Distinct().ToList();
            }

            // Because the check requires a non-empty list, an explicitly empty claim list is
            // rejected as invalid, while a null list skips this whole block.
            if (CheckStorageClaimsRequests(request.StorageClaims) is false)
                return BadRequest(
                    HandlerResult<object>.Failure("SourceSystemInvalidClaims", "Переданы некорректные права."));
        }

        // Если в запросе был изменен сертификат.
        if (string.IsNullOrWhiteSpace(request.Certificate) is false)
        {
            if (TryParseCertificate(request.Certificate, out var certificate, out var fail) is false)
                return fail!;

            // Parsed thumbprints are lower case (see TryParseCertificate). The uniqueness test
            // below compares with the stored thumbprint ignoring case, so re-sending the system's
            // current certificate is not reported as a duplicate.
            request.CertificateRaw = certificate!.Raw;
            request.Thumbprint = certificate!.Thumbprint;
        }

        // Если отпечаток был изменен и новый отпечаток уже существует в системе.
        if (string.IsNullOrWhiteSpace(request.Thumbprint) is false &&
            string.Equals(request.Thumbprint, (await _users.GetSourceSystemOrDefaultAsync(id))?.Certificate?.Thumbprint,
                StringComparison.OrdinalIgnoreCase) is false &&
            await _formValidationBl.ExistsThumbprint(request.Thumbprint))
            return BadRequest(HandlerResult<object>.Failure("SourceSystemThumbprintAlreadyExists",
                "Отпечаток уже зарегистрирован в ValdeTra Архив."));

        // Если указан некорректный url для уведомлений.
        if (string.IsNullOrEmpty(request.NotificationAddress) is false &&
            StringHelpers.ValidateUrl(request.NotificationAddress) is false)
            return BadRequest(HandlerResult<object>.Failure("InvalidUri", "Некорректный идентификатор ресурса."));

        // Name may be null in an update, and ?. keeps it null instead of throwing.
        request.Name = request.Name?.Trim();


        var domain = request.ToDomainObject();
        // The route id is set after mapping, so any id the mapping produces is replaced by the one
        // in the URL.
        domain.Id = id;

        await _users.UpdateSourceSystemAsync(domain);

        return NoContent();
    }

    /// <summary>
    ///     Редактирование хранилища.
    /// </summary>
    /// <param name="id">Уникальный идентификатор хранилища.</param>
    /// <param name="request">Объект запроса.</param>
    /// <returns>Результат выполнения.</returns>
    [HttpPut]
    [Route("storage/{id}")]
    [LoggingFilterFactory(EventType.UpdateStorage)]
    public async Task<ActionResult> UpdateStorageAsync(int id, [FromBody] StorageUpdateApiRequest request)
    {
        // Если пользователь не является суперпользователем.
        if (CurrentUser.IsSuperUser is false)
        {
            // Only superusers may change storages; every other caller is refused before any
            // lookup.
            _legacyLogger.LogError("Попытка несанкционированного изменения хранилища с идентификатором {@storageId}. Идентификатор пользователя: {@userId}.", id, CurrentUser.SourceSystem?.Id);
            return Forbid();
        }

        // The existence check follows the superuser check, so non-superusers never learn whether
        // the id exists.
        if (await _formValidationBl.ExistNotDeletedStoragesAsync(id) is not true)
            return NotFound(HandlerResult<object>.Failure("StorageDoesntExist", "Хранилище не существует или недоступно."));

        // As in source system updates, a null name stays null and only a present name is trimmed.
        request.Name = request.Name?.Trim();

        var domain = request.ToDomainObject();
        domain.Id = id;

        await _users.UpdateStorageAsync(domain);

        return NoContent();
    }

    /// <summary>
    ///     Удаление информационной системы.
    /// </summary>
    /// <param name="id">Уникальный идентификатор информационной системы.</param>
    /// <param name="stIds">Идентификаторы хранилищ.</param>
    /// <returns>Результат выполнения.</returns>
    [HttpDelete]
    [Route("sourcesystem/{id}")]
    [LoggingFilterFactory(EventType.DeleteSourceSystem)]
    public async Task<ActionResult> DeleteSourceSystemAsync(int id, [FromBody] List<int> stIds)
    {
        // Existence checks run before the permission check here, so a non-superuser probing an
        // unknown id gets 404 rather than 403. The storage ids come from the request body.
        if (await _formValidationBl.ExistsNotDeletedSourceSystemAsync(id, CurrentUser.Manageable) is not true)
            return NotFound(HandlerResult<object>.Failure("ISDoesntExist",
                "Информационная система не существует или недоступна."));

        if (await _formValidationBl.ExistNotDeletedStoragesAsync(stIds) is not true)
            return NotFound(HandlerResult<object>.Failure("StorageDoesntExist", "Хранилище не существует или недоступно."));

        // Если пользователь не является суперпользователем и он пытается удалить
        // администратора ИС из одного из своих хранилищ.
        if (CurrentUser.IsSuperUser is false && (stIds.Inside(CurrentUser.Manageable) is false ||
                await _formValidationBl.IsAdminSourceSystem(id, stIds)))
        {
            // A non-superuser is also refused when IsAdminSourceSystem reports the system as an
            // administrator in the listed storages, not only when a storage lies outside
            // CurrentUser.Manageable.
            _legacyLogger.LogError("Попытка несанкционированного удаления информационной системы с идентификатором {@ssId}. Идентификатор пользователя: {@userId}.", id, CurrentUser.SourceSystem?.Id);
            return Forbid();
        }

        // Removal is scoped to the storage ids in stIds.
        await _users.DeleteSourceSystemAsync(id, stIds);

        return NoContent();
    }

    /// <summary>
    ///     Удаление хранилища.
    /// </summary>
    /// <param name="id">Уникальный идентификатор хранилища.</param>
    /// <returns>Результат выполнения.</returns>
    [HttpDelete]
    [Route("storage/{id}")]
    public async Task<ActionResult> DeleteStorageAsync(int id, CancellationToken cancellationToken)
    {
        // The begin entry records the storage id. As with creation, the end entry is written only
        // on the success path.
        _logger.InformationActionBegin(_context.HttpContext!.TraceIdentifier, EventType.DeleteStorage, CurrentUser, id);

        if (await _formValidationBl.ExistNotDeletedStoragesAsync(id) is not true)
            return NotFound(HandlerResult<object>.Failure("StorageDoesntExist", "Хранилище не существует или недоступно."));

        // The quick look is loaded after the existence check and handed to the base-class
        // manageability check together with the underlying logger.
        var storage = await _users.GetStorageQuickLookAsync(id, cancellationToken);

        // Если пользователь не является суперпользователем
        // и одного из управляемых им хранилищ.
        if (RequireStorageManageable(_logger.GetLogger(), storage, out var fail) is false)
            return fail;

        // Если в хранилище содержатся контейнеры.
        if (await _containers.HasAnyContainers(id, cancellationToken))
            return BadRequest(HandlerResult.Failure("StorageNotEmpty", "Хранилище содержит контейнеры."));

        // Если это случайно не последнее хранилище.
        if (!CurrentUser.IsSuperUser && CurrentUser.Manageable.Count <= 1)
            return BadRequest(HandlerResult.Failure("LastStorage", "Невозможно удалить последнее хранилище, в котором Вы администратор."));

        // Reached only when the storage is manageable by the caller, holds no containers, and, for
        // a non-superuser, is not their last manageable storage. For example, a caller whose
        // Manageable count is 1 gets LastStorage instead.
        await _users.DeleteStorageAsync(id);
        
        _logger.InformationActionEnd(_context.HttpContext!.TraceIdentifier, EventType.DeleteStorage, CurrentUser);
        return NoContent();
    }
    #region Вспомогательные методы.

    /// <summary>
    ///     Проверка валидности прав к хранилищам, переданных в запросе.
    /// </summary>
    /// <param name="storageClaimsRequests">Список прав к хранилищам в запросе.</param>
    /// <returns>
    ///     True, если все права валидны. В противном случае - false.
    /// </returns>
    private static bool CheckStorageClaimsRequests(List<StorageClaimsApiRequest> storageClaimsRequests)
    {
        // The explicit Count test matters because All over an empty list returns true. With it, an
        // empty list is reported as invalid.
        return storageClaimsRequests.Count > 0 && storageClaimsRequests.All(x => x.IsClaimsValid());
    }

    /// <summary>
    ///     Попытаться преобразовать сертификат.
    /// </summary>
    /// <param name="certificate64">Сертификат в base64 представлении.</param>
    /// <param name="certificate">Сертификат.</param>
    /// <param name="fail">Неверный запрос.</param>
    /// <returns>
    ///     True, если удалось преобразовать сертификат. В противном случае - false.
    /// </returns>
    private static bool TryParseCertificate(string certificate64, out Certificate? certificate, out ActionResult? fail)
    {
        // Both out values are set first, so every return path leaves them defined: certificate on
        // success, fail on failure.
        certificate = null;
        fail = null;

        // The input is first decoded once, expecting the bytes of a certificate.
        var rawCertificate = FromBase64(certificate64);

        if (rawCertificate is null)
        {
            fail = new BadRequestObjectResult(
                HandlerResult<object>.Failure("InvalidCertificateFormat", "Некорректный формат сертификата."));

            return false;
        }

        // If the decoded bytes are not a certificate, they are treated as ASCII text holding
        // base64 and decoded a second time. This accepts input that was base64-encoded twice.
        var x509 = CreateCertificate(rawCertificate);
        if (x509 is null)
        {
            certificate64 = Encoding.ASCII.GetString(rawCertificate);
            rawCertificate = FromBase64(certificate64);

            if (rawCertificate is null)
            {
                fail = new BadRequestObjectResult(
                    HandlerResult<object>.Failure("InvalidCertificateFormat", "Некорректный формат сертификата."));

                return false;
            }

            x509 = CreateCertificate(rawCertificate);
            if (x509 is null)
            {
                fail = new BadRequestObjectResult(
                    HandlerResult<object>.Failure("InvalidCertificateFormat", "Некорректный формат сертификата."));

                return false;
            }
        }

        // Disposes the X509Certificate2 when the method returns. Only the thumbprint string and
        // the raw bytes leave this method.
        using var _ = x509;
        // X509Certificate2.Thumbprint is upper-case hex, and it is lowered here so every stored
        // thumbprint has one case.
        var thumbprint = x509.Thumbprint.ToLower();

        // rawCertificate holds whichever bytes actually parsed, so in the twice-encoded case the
        // inner bytes are stored, not the first decode.
        certificate = new Certificate(thumbprint, null, rawCertificate);

        return true;
    }

    /// <summary>
    /// Turns only FormatException into null. The first call gets a non-blank string from the
    /// callers, and the retry gets the ASCII text of the first decode.
    /// </summary>
    private static byte[]? FromBase64(string base64)
    {
        try
        {
            return Convert.FromBase64String(base64);
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// Turns a CryptographicException from the byte-array constructor into null, so
    /// TryParseCertificate can try the second decode or report the bad format.
    /// </summary>
    private static X509Certificate2? CreateCertificate(byte[] certificate)
    {
        try
        {
            return new X509Certificate2(certificate);
        }
        catch (CryptographicException)
        {
            return null;
        }
    }
    #endregion

    /// <summary>
    /// JSON shape of one entry in the superuser list, with lower-case property names.
    /// </summary>
    public class SuperuserApiResponse
    {
        [JsonPropertyName("id")]
        public required int Id { get; set; }

        [JsonPropertyName("name")]
        public required string Name { get; set; }

        [JsonPropertyName("thumbprint")]
        public required string Thumbprint { get; set; }
    }

    #region Уведомления

    /// <summary>
    /// Only one notification type exists, and its numeric value 1 is what clients receive in the
    /// type field.
    /// </summary>
    public enum NotificationTypeApiResponse
    {
        /// <summary>
        ///     Создан суперпользователь.
        /// </summary>
        SuperuserCreated = 1,
    }

    public enum NotificationStatusApiResponse
    {
        Unread = 1,
        Read = 2,
    }

    /// <summary>
    /// JSON shape of one notification: created and read are Unix seconds, read is null while
    /// unread, and data is the deserialized stored content.
    /// </summary>
    public class NotificationApiResponse
    {
        [JsonPropertyName("id")]
        public required int Id { get; set; }

        [JsonPropertyName("type")]
        public required int Type { get; set; }

        [JsonPropertyName("status")]
        public required int Status { get; set; }

        /// <summary>
        /// Nullable because stored content that is the JSON literal null deserializes to null.
        /// </summary>
        [JsonPropertyName("data")]
        public required Dictionary<string, object>? Data { get; set; }

        [JsonPropertyName("created")]
        public required long Created { get; set; }

        [JsonPropertyName("read")]
        public required long? Read { get; set; }
    }
    #endregion
}
