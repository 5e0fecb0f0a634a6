/*
 * Base class for API controllers that gives them permission checks on the current principal, taken
 * from the request's HttpContext. Each check returns true with fail set to null when access is
 * allowed, or false with fail holding the response to send. A caller tests the bool and returns
 * fail when it is false. The storage and container checks run in a fixed order: the object must
 * exist, then the storage must be in the user's StorageIds, then the user needs the requested
 * claim or the storage must be in Manageable. A superuser skips every step after the existence
 * check.
 */
using Archive.BE.Auth;
using Archive.Enums.Policys;
using Archive.Web.Model.BaseWebModels;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Archive.Web.Common.Base;

/// <summary>
/// Класс базового WebApi контроллера.
/// </summary>
[ApiController]
[SkipStatusCodePages]
public abstract class BaseApiController : ControllerBase
{
    /// <summary>
    /// Supplies the current HttpContext for every CurrentUser read, so each check looks at the
    /// principal of the request being handled.
    /// </summary>
    private readonly IHttpContextAccessor _contextAccessor;

    /// <summary>
    /// Конструктор класса контроллера.
    /// </summary>
    /// <param name="contextAccessor">HttpContextAccessor.</param>
    protected BaseApiController(IHttpContextAccessor contextAccessor)
    {
        _contextAccessor = contextAccessor;
    }

    /// <summary>
    /// Текущий пользователь/информационная система.
    /// </summary>
    protected ArchivePrincipal? CurrentUser => _contextAccessor.HttpContext.User as ArchivePrincipal;

    /// <summary>
    /// Метод проверяющий что текущий пользователь является суперпользователем.
    /// </summary>
    /// <param name="fail">При отстутствии необходимых прав выводит сообщение об ошибке.</param>
    protected bool RequireSuperuser(out ActionResult fail)
    {
        // A failure here gives a plain 403 Forbid with no error payload, unlike the storage
        // checks, which attach a HandlerResult.
        if (!CurrentUser.IsSuperUser)
        {
            fail = Forbid();
            return false;
        }
        fail = null;
        return true;
    }

    /// <summary>
    /// Метод проверяющий что текущий пользователь не является суперпользователем.
    /// </summary>
    /// <param name="fail">При отстутствии необходимых прав выводит сообщение об ошибке.</param>
    protected bool RequireNoSuperUser(out ActionResult fail)
    {
        if (CurrentUser.IsSuperUser)
        {
            // The inverse check answers with 401 and a HandlerResult failure body, not 403.
            fail = Unauthorized(HandlerResult<object>.Failure("ISDoesntExist", "Действие недоступно для выполнения суперпользователем."));
            return false;
        }
        fail = null;
        return true;
    }

    /// <summary>
    /// Метод проверяющий что для текущего пользователя существует контейнер с идентификатором и доступно действие с апсольным доступом.
    /// </summary>
    /// <typeparam name="TLogger">Тип логгера.</typeparam>
    /// <param name="logger">Логгер.</param>
    /// <param name="containerId">Идентификатор контейнера.</param>
    /// <param name="storage">Информация по хранилищу.</param>
    /// <param name="claim">Тип доступа.</param>
    /// <param name="fail">При отстутствии необходимых прав выводит сообщение об ошибке.</param>
    protected bool RequireContainerClaim<TLogger>(ILogger<TLogger> logger, Guid containerId, StorageQuickLook storage, ClaimEnum claim, out ActionResult fail)
    {
        const string ContainerNotFound = "Запрошенный контейнер с идентификатором {containerId} не существует или удалён. Имя пользователя, запросившего контейнер: {userName} (идентификатор: {userId}).";
        var response = HandlerResult<object>.Failure("DocumentNotAvailable", "Документ не существует или недоступен.");
        if (storage == null)
        {
            // A missing SourceSystem is logged with the fixed fallback name and id 0.
            logger.LogError(ContainerNotFound, containerId, CurrentUser.SourceSystem?.Name ?? "Суперпользователь", CurrentUser.SourceSystem?.Id ?? 0);
            fail = NotFound(response);
            return false;
        }
        // A storage outside the user's StorageIds gets the same 404 body as a missing container,
        // so the two cases look the same to the caller.
        if (!CurrentUser.IsSuperUser && !CurrentUser.StorageIds.Contains(storage.Id))
        {
            const string LogUnauthorizedContainerAccess = "Попытка несанкционированного доступа к контейнеру {containerId} из хранилища {storageName} (идентификатор: {storageId}) от пользователя {userName} (идентификатор: {userId}).";
            logger.LogError(LogUnauthorizedContainerAccess, containerId, storage.Name, storage.Id, CurrentUser.SourceSystem.Name, CurrentUser.SourceSystem.Id);
            fail = NotFound(response);
            return false;
        }
        // Membership in Manageable is enough without the claim. Example: StorageIds {5}, a Read
        // claim on 5, Write requested on 5, and 5 not manageable; the membership check passes and
        // this one fails.
        if (!CurrentUser.IsSuperUser && !CurrentUser.HasClaim(storage.Id, claim) && !CurrentUser.Manageable.Contains(storage.Id))
        {
            const string LogUnauthorizedContainerAccess = "Попытка несанкционированного доступа к контейнеру {containerId} из хранилища {storageName} (идентификатор: {storageId}) от пользователя {userName} (идентификатор: {userId}).";
            logger.LogError(LogUnauthorizedContainerAccess, containerId, storage.Name, storage.Id, CurrentUser.SourceSystem.Name, CurrentUser.SourceSystem.Id);
            // The status depends on the user's other claims on this storage. A Write or Delete
            // claim gives 403, and anything else gives 404. In the example above the user has
            // neither, so the result is NotFound.
            if (CurrentUser.HasClaim(storage.Id, ClaimEnum.Write) ||
                CurrentUser.HasClaim(storage.Id, ClaimEnum.Delete))
            {
                fail = Forbid();
                return false;
            }
            else { fail = NotFound(response); }
            return false;
        }
        fail = null;
        return true;
    }

    /// <summary>
    /// Метод проверяющий что для текущего пользователя существует хранилище с идентификатором и доступно действие с апсольным доступом.
    /// </summary>
    /// <typeparam name="TLogger">Тип логгера.</typeparam>
    /// <param name="logger">Логгер.</param>
    /// <param name="storage">Хранилище.</param>
    /// <param name="claim">Тип доступа.</param>
    /// <param name="fail">При отстутствии необходимых прав выводит сообщение об ошибке.</param>
    protected bool RequireStorageClaim<TLogger>(ILogger<TLogger> logger, StorageQuickLook storage, ClaimEnum claim, out ActionResult fail)
    {
        // Same order as the container check, with two differences: a missing storage or a storage
        // outside StorageIds returns 404 without a log entry, and a missing claim always returns
        // 403.
        var response = HandlerResult<object>.Failure("StorageDoesntExist", "Хранилище не существует или недоступно.");
        if (storage == null)
        {
            fail = NotFound(response);
            return false;
        }
        if (!CurrentUser.IsSuperUser && !CurrentUser.StorageIds.Contains(storage.Id))
        {
            fail = NotFound(response);
            return false;
        }
        if (!CurrentUser.IsSuperUser && !CurrentUser.HasClaim(storage.Id, claim) && !CurrentUser.Manageable.Contains(storage.Id))
        {
            const string LogUnauthorizedStorageAccess = "Попытка несанкционированного доступа к хранилищу {storageName} (идентификатор: {@storageId}) от пользователя {userName} (идентификатор: {userId}).";
            logger.LogError(LogUnauthorizedStorageAccess, storage.Name, storage.Id, CurrentUser.SourceSystem.Name, CurrentUser.SourceSystem.Id);
            fail = Forbid();
            return false;
        }
        fail = null;
        return true;
    }
    /// <summary>
    /// Passes only for a superuser or for a storage in Manageable. Claims and StorageIds do not
    /// count here.
    /// </summary>
    protected bool RequireStorageManageable<TLogger>(ILogger<TLogger> logger, StorageQuickLook storage, out ActionResult fail)
    {
        var response = HandlerResult<object>.Failure("StorageDoesntExist", "Хранилище не существует или недоступно.");
        if (storage == null)
        {
            fail = NotFound(response);
            return false;
        }
        if (!CurrentUser.IsSuperUser && !CurrentUser.Manageable.Contains(storage.Id))
        {
            const string LogUnauthorizedStorageAccess = "Попытка несанкционированного доступа к хранилищу {storageName} (идентификатор: {@storageId}) от пользователя {userName} (идентификатор: {userId}).";
            logger.LogError(LogUnauthorizedStorageAccess, storage.Name, storage.Id, CurrentUser.SourceSystem.Name, CurrentUser.SourceSystem.Id);
            // As in RequireContainerClaim, a Write or Delete claim on the storage turns the 404
            // into a 403.
            if (CurrentUser.HasClaim(storage.Id, ClaimEnum.Write) ||
                CurrentUser.HasClaim(storage.Id, ClaimEnum.Delete))
            {
                fail = Forbid();
                return false;
            }
            else { fail = NotFound(response); }
            return false;
        }
        fail = null;
        return true;
    }
    /// <summary>
    /// Checks a bare storage id, with no storage object and no claim. A null id and an id outside
    /// StorageIds both give 404, and a superuser passes with any id that has a value.
    /// </summary>
    protected bool RequireStorageAvailable(int? stId, out ActionResult fail)
    {
        var response = HandlerResult<object>.Failure("StorageDoesntExist", "Хранилище не существует или недоступно.");
        if (!stId.HasValue)
        {
            fail = NotFound(response);
            return false;
        }
        if (!CurrentUser.IsSuperUser && !CurrentUser.StorageIds.Contains(stId.Value))
        {
            fail = NotFound(response);
            return false;
        }
        fail = null;
        return true;
    }
}
