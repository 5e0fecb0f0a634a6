namespace Archive.Cryptography.Models;

/// <summary>
/// Represents parameters required to delete an unauthenticated attribute from a signer.
/// </summary>
public struct CMSG_CTRL_DEL_SIGNER_UNAUTH_ATTR_PARA
{
    /// <summary>
    /// Size of the structure in bytes. Must be set to `sizeof(CMSG_CTRL_DEL_SIGNER_UNAUTH_ATTR_PARA)`.
    /// </summary>
    public int cbSize;

    /// <summary>
    /// Index of the signer whose unauthenticated attribute will be deleted.
    /// </summary>
    public int dwSignerIndex;

    /// <summary>
    /// Index of the unauthenticated attribute to delete. The index refers to the position 
    /// of the attribute within the signer's attribute collection.
    /// </summary>
    public int dwUnauthAttrIndex;
}
