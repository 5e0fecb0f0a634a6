/*
 * Availability of a document-store database link. Seeded into dictionary_availabilities (no 0 key).
 */
using System.ComponentModel;

namespace Archive.Enums.DbStore;

public enum DbAvailability
{
    [Description("Активна")] Active = 1,
    [Description("Только чтение")] Standby = 2,
    [Description("Отключена")] Unavailable = 3
}
