/*
 * Supported database engines; None is the zero default and the factory rejects it.
 */
namespace Archive.Config.Models;

internal enum DatabaseProvider
{
    None,
    PostgreSql,
    Oracle
}
