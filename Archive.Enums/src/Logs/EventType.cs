/*
 * Kind of a logged API request; the description is written to the request log.
 */
using System.ComponentModel;

namespace Archive.Enums.Logs;

/// <summary>
/// No member is 0, so default(EventType) has no name: GetDescription returns "0" for it, because
/// ToString gives "0", GetField finds no field of that name and the name itself is returned.
/// </summary>
public enum EventType
{
    [Description("Создание контейнера")] Creation = 1,
    [Description("Изменение контейнера")] Editing = 2,
    [Description("Удаление контейнера")] Deletion = 3,
    [Description("Поиск контейнеров")] ContainerSearching = 4,
    [Description("Создание хранилища")] CreateStorage = 5,
    [Description("Изменение хранилища")] UpdateStorage = 6,
    [Description("Удаление хранилища")] DeleteStorage = 7,
    [Description("Создание информационной системы")] CreateSourceSystem = 8,
    [Description("Изменение информационной системы")] UpdateSourceSystem = 9,
    [Description("Удаление информационной системы")] DeleteSourceSystem = 10
}
