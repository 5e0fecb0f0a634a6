/*
 * Bit-flag module identifiers; Unknown is zero, the empty combination.
 */
using System;

namespace Archive.Config.Models
{
    [Flags]
    public enum AppModule
    {
        Unknown = 0,
        All = 1,
        Api = 2,
        Updater = 4,
        ArchiveCa = 8
    }
}
