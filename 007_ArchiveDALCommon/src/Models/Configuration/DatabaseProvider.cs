/*
 * Lists the selectable database engines; an unset value defaults to Unknown.
 */
namespace Archive.DAL.Common.Models.Configuration;

public enum DatabaseProvider
{
    Unknown = 0,
    PostgreSql = 1,
    Oracle = 2
}
