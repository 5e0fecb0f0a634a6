using System.Runtime.InteropServices.ComTypes;

namespace Archive.Cryptography.Models;

/// <summary>
/// Represents a structure used for verifying CAdES (CMS Advanced Electronic Signatures) messages.
/// Contains information about the size of the structure and pointers to the message parameter structure
/// and the CAdES verification structure.
/// </summary>
public struct CADES_VERIFY_MESSAGE_PARA
{
    public uint dwSize;

    /// <summary>
    /// Must point to a CRYPT_VERIFY_MESSAGE_PARA; dwSize covers only this wrapper, not the
    /// pointed-to structures, which must outlive the call.
    /// </summary>
    public nint pVerifyMessagePara;

    public nint pCadesVerifyPara;
}
