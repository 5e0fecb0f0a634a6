/*
 * Derives the ArchiveCa flag from optional options, defaulting to false.
 */
namespace Archive.Configuration.Options;

public class Modules
{
    public Modules(ArchiveCaOptions? archiveCaOptions = null)
    {
        ArchiveCa = archiveCaOptions?.UseArchiveCa ?? false;
    }

    public bool ArchiveCa { get; set; }
}
