/*
 * Storage view extended with a list of source systems and their claims.
 */
using Archive.BE.Auth;

namespace Archive.BE.Auth;

public class Storage : StorageQuickLook
{
    public List<SourceSystemClaims> SourceSystemClaims { get; set; } = null!;
}
