/*
 * Rights a source system holds on a storage. Seeded into the claims dictionary (no 0 key).
 */
using System.ComponentModel;

namespace Archive.Enums.Policys;

public enum ClaimEnum
{
    [Description("Право просмотра и поиска контейнеров")] Read = 1,
    [Description("Право загружать новые контейнеры")] Write = 2,
    [Description("Право изменять контейнеры")] Edit = 3,
    [Description("Право удалять контейнеры")] Delete = 4,
    [Description("Право скачивать контейнеры")] Download = 5,
    [Description("Право управления хранилищем")] Manage = 6,
    [Description("Право удалять подписи")] SignDelete = 7,
    [Description("Администратор хранилища")] Administrator = 8,
    [Description("Суперпользователь")] SuperUser = 9
}
