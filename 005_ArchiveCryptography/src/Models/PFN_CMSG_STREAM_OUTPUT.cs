namespace Archive.Cryptography.Models;

/// <summary>
/// Represents a delegate for streaming output from a cryptographic message (e.g., CMS/PKCS7).
/// </summary>
/// <param name="pvArg">A pointer to an application-defined value that was passed to <see cref="CMSG_STREAM_INFO"/> structure.</param>
/// <param name="pbData">A pointer to a buffer that contains the encoded content to be output.</param>
/// <param name="cbData">The number of bytes in the <paramref name="pbData"/> buffer.</param>
/// <param name="fFinal">Indicates whether this is the final block of data (`true`) or not (`false`).</param>
/// <returns>
/// Returns <c>true</c> if the output was successfully processed; otherwise, <c>false</c>.
/// </returns>
/// <remarks>
/// This delegate is used to handle streaming of encoded content, typically as part of cryptographic message processing.
/// The function is called iteratively to process data chunks until the final block is indicated by <paramref name="fFinal"/>.
/// </remarks>
public delegate bool PFN_CMSG_STREAM_OUTPUT(nint pvArg, nint pbData, int cbData, bool fFinal);
