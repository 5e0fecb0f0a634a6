/*
 * Enumerations of the document (container) domain. Values start at 1: the dictionary tables are
 * seeded from these enums and a seed row may not have the key 0. Descriptions are the labels shown
 * to users and written to the dictionary tables.
 */
using System.ComponentModel;

namespace Archive.Enums;

public static class DocumentEnums
{
    /// <summary>
    /// Status of a container. The plugin ContainerStatus is converted to and from this one by number.
    /// </summary>
    public enum ContainerStatus
    {
        [Description("Создан")] Created = 1,
        [Description("Загружен")] Uploaded = 2,
        [Description("Поставлен в обработку")] InProcess = 3,
        [Description("Обрабатывается")] Processing = 4,
        [Description("Ожидает обработки")] Pending = 5,
        [Description("Проверен")] Checked = 6,
        [Description("Проверен с ошибками")] CheckedWithErrors = 7,
        [Description("Ожидает подписания")] AwaitingSignature = 8,
        [Description("Сохранён в базе данных")] SavedInDb = 9,
        [Description("Ошибка сохранения")] SavingError = 10,
        [Description("Обработка завершена")] Completed = 11,
        [Description("Усовершенствуется")] Enhancing = 12,
        [Description("Усовершенствован")] Enhanced = 13,
        [Description("Ожидает усовершенствования")] AwatingEnhancing = 14,
        [Description("В архиве")] InArchive = 15,
        [Description("Доступ ограничен")] Restricted = 16,
        [Description("Сброшен")] Reset = 17,
        [Description("Помечен на удаление")] ToBeDeleted = 18,
        [Description("Ошибка")] Error = 19,
        [Description("Доступен")] Available = 20,
        [Description("Помещён в архив")] RemovedToArchive = 21,
        [Description("Долговременное хранение")] LongTermStorage = 22,
        [Description("Ошибка долговременного хранения")] LongTermStorageError = 23,
        [Description("Удалён успешно")] AutoDeleted = 24,
        [Description("Удалён по истечении срока хранения")] DeletedByTimeExpiry = 25
    }

    /// <summary>
    /// Storage (save) type of a container. NotSet in an update request means "leave unchanged";
    /// Unknown in a create request means "use Universal".
    /// </summary>
    public enum ContainerSaveType
    {
        [Description("Временное хранение")] Temporary = 1,
        [Description("Постоянное хранение")] Permanent = 2,
        [Description("Ежедневное хранение")] Daily = 3,
        [Description("Архивное хранение")] Archive = 4,
        [Description("Хранение в информационном хранилище")] InformationStorage = 5,
        [Description("Хранение до даты, заданной информационной системой")] InformationSystem = 6,
        [Description("Универсальное хранение")] Universal = 7,
        [Description("Сохранён вручную")] Manual = 8,
        [Description("Сохранён автоматически")] Automatic = 9,
        [Description("Неизвестно")] Unknown = 0,
        [Description("Не задан")] NotSet = 0
    }

    public enum SignedDocumentStatus
    {
        [Description("Без подписания")] None = 0,
        [Description("С подписанием")] WithSigning = 1,
        [Description("Подписание недоступно из-за ошибки соединения")] SigningNotAvailableDueToConnectionError = 2
    }

    /// <summary>
    /// CAdES format a signature is enhanced to.
    /// </summary>
    public enum CadesType
    {
        [Description("CAdES-BES")] EnhancedWithoutTS = 1,
        [Description("CAdES-X Long Type 1")] Signature = 2,
        [Description("CAdES-T")] SignatureWithTimestamp = 3,
        [Description("CAdES-A")] ArchivalSignatureWithTimestamp = 4,
        [Description("CAdES-X Long Type 1")] CadesXLongPeriod = 5
    }

    public enum ReportStatusEnum
    {
        [Description("Формируется")] ReportInCreate = 1,
        [Description("Сформирован")] ReportCreated = 2
    }

    public enum ReportTypeEnum
    {
        [Description("Периодический отчёт")] PeriodicalFacts = 1
    }
}
