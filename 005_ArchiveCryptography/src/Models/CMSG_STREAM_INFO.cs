namespace Archive.Cryptography.Models;

/// <summary>
/// Represents a C-style structure used to provide stream-based content information for CMS/PKCS7 message processing.
/// This structure is used to facilitate streaming of content in scenarios such as cryptographic message decoding or encryption.
/// </summary>
public struct CMSG_STREAM_INFO
{
    /// <summary>
    /// The length of the content in bytes. This defines the size of the input data that will be provided to the callback.
    /// </summary>
    public uint cbContent;

    /// <summary>
    /// The callback function pointer used to process the streamed content. 
    /// The function is invoked with the given signature pattern:
    /// <para>
    /// <c>(nint pvArg, nint pbData, int cbData, bool fFinal) → bool</c>
    /// </para>
    /// Where:
    /// <list type="bullet">
    /// <item><description><c>pvArg</c>: A user-defined pointer passed through <c>pvArg</c>.</description></item>
    /// <item><description><c>pbData</c>: A pointer to the buffer containing the stream data.</description></item>
    /// <item><description><c>cbData</c>: The number of bytes in the buffer pointed to by <c>pbData</c>.</description></item>
    /// <item><description><c>fFinal</c>: Indicates whether this is the final chunk of data (true) or not (false).</description></item>
    /// </list>
    /// Returns <c>true</c> if processing is successful, <c>false</c> otherwise.
    /// </summary>
    public PFN_CMSG_STREAM_OUTPUT pfnStreamOutput;

    /// <summary>
    /// A user-defined pointer passed into the callback function. This can be used to pass additional context or state information.
    /// </summary>
    public nint pvArg;
}
