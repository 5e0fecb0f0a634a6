using Archive.BE.Auth;
using Archive.Enums.Logs;
using Archive.Helpers;
using Archive.Logger;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using static Microsoft.Extensions.Logging.LoggerMessage;

namespace Archive.AdminApi.Controllers;

/// <summary>
/// Класс логгер для сервиса <see cref="UserController" />.
/// </summary>
public partial class UserControllerLogger : BaseLogger<UserControllerLogger>
{
    /// <summary>
    /// Kept separately from the base class so this class can call IsEnabled on the logger; the
    /// generated partial methods locate this field by its ILogger type.
    /// </summary>
    private readonly ILogger<UserControllerLogger> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserControllerLogger"/> class.
    /// </summary>
    /// <param name="logger"><see cref="ILogger{TCategoryName}" />.</param>
    public UserControllerLogger(ILogger<UserControllerLogger> logger)
        : base(logger)
    {
        // A request without a source system is logged as a superuser with a null identifier.
        _logger = logger;
    }

    /// <summary>
    /// Опубликовать информационное сообщение.
    /// </summary>
    /// <param name="id">Идентификатор запроса.</param>
    /// <param name="eventType">Тип события.</param>
    /// <param name="requestState">Состояние запроса.</param>
    /// <param name="userName">Наименование пользователя.</param>
    /// <param name="userId">Идентификатор пользователя.</param>
    /// <param name="arguments">Параметры запроса.</param>
    [LoggerMessage(Message =
        "Событие {id}. {eventType}. {requestState}. Пользователь {userName} (идентификатор: {userId}). Параметры запроса: {arguments}.",
        Level = LogLevel.Information,
        EventId = 8192)]
    public partial void InformationAction(
        string id,
        string eventType,
        string requestState,
        string userName,
        int? userId,
        string arguments);

    /// <summary>
    /// Опубликовать информационное сообщение.
    /// </summary>
    /// <param name="id">Идентификатор запроса.</param>
    /// <param name="eventType">Тип события.</param>
    /// <param name="requestState">Состояние запроса.</param>
    /// <param name="userName">Наименование пользователя.</param>
    /// <param name="userId">Идентификатор пользователя.</param>
    [LoggerMessage(
        Message = "Событие {id}. {eventType}. {requestState}. Пользователь {userName} (идентификатор: {userId}).",
        Level = LogLevel.Information,
        EventId = 8193)]
    public partial void InformationAction(
        string id,
        string eventType,
        string requestState,
        string userName,
        int? userId);

    /// <summary>
    /// Опубликовать информационное сообщение о начале обработки запроса.
    /// </summary>
    /// <typeparam name="T">Тип аргумента.</typeparam>
    /// <param name="id">Идентификатор запроса.</param>
    /// <param name="eventType">Тип события.</param>
    /// <param name="user">Пользователь.</param>
    /// <param name="args">Параметры запроса.</param>
    public void InformationActionBegin<T>(string id, EventType eventType, ArchivePrincipal user, T args)
    {
        // The guard skips JSON serialization of the arguments and the enum description lookup when
        // Information is off; the generated method checks the level again itself, so this check
        // only saves the cost of building the arguments.
        if (_logger.IsEnabled(LogLevel.Information))
        {
            // Calls the overload with EventId 8192, whose message carries the serialized
            // parameters; the end message uses 8193 without them, so the two phases can be
            // filtered apart by event id.
            InformationAction(
                id,
                eventType.GetDescription(),
                "Начало обработки запроса",
                user.SourceSystem?.Name ?? "Суперпользователь",
                user.SourceSystem?.Id,
                JsonSerializer.Serialize(args));
        }
    }

    /// <summary>
    /// Опубликовать информационное сообщение о завершении обработки запроса.
    /// </summary>
    /// <param name="id">Идентификатор запроса.</param>
    /// <param name="eventType">Тип события.</param>
    /// <param name="user">Пользователь.</param>
    public void InformationActionEnd(
        string id,
        EventType eventType,
        ArchivePrincipal user)
    {
        // Same guard as at the start, here only sparing the description lookup, since no arguments
        // are serialized at the end.
        if (_logger.IsEnabled(LogLevel.Information))
        {
            InformationAction(
                id,
                eventType.GetDescription(),
                "Обработка запроса завершена",
                user.SourceSystem?.Name ?? "Суперпользователь",
                user.SourceSystem?.Id);
        }
    }
}
