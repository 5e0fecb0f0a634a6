/*
 * Catalogue or Storage target kinds, with Unknown as the zero default.
 */
namespace Archive.Config.Models;

internal enum TargetType
{
    Unknown,
    Catalogue,
    Storage
}
