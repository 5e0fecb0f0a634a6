/*
 * Packs a set of signatures into one in-memory ZIP archive, one entry per signature holding its
 * Raw bytes, and returns the archive as a byte array.
 */
using Archive.BE.Signature;

using System.IO.Compression;

namespace Archive.Web.Common.Utilities;

/// <summary>
/// Вспомогательный класс для работы с подписями.
/// </summary>
public static class SignatureProcessor
{
    /// <summary>
    /// Метод сжатия подписи.
    /// </summary>
    /// <param name="signatures">Подписи которые необходимо сжать.</param>
    public static byte[] Compress(IEnumerable<Archive.BE.Signature.Signature> signatures)
    {
        using MemoryStream output = new();
        // leaveOpen true keeps output usable once the archive is disposed. Disposing it before
        // ToArray writes the ZIP directory. An empty sequence yields a valid empty archive.
        using (ZipArchive zipArchive = new(output, ZipArchiveMode.Create, true))
        {
            foreach (var signature in signatures)
            {
                using var entryStream = zipArchive.CreateEntry(GetFilename(signature), CompressionLevel.Fastest)
                                            .Open();
                entryStream.Write(signature.Raw, 0, signature.Raw.Length);
            }
        }
        return output.ToArray();
    }
    /// <summary>
    /// Builds the entry name from the signature Id; for example, Id 42 gives "signature-42.sig".
    /// </summary>
    public static string GetFilename(Archive.BE.Signature.Signature signature) => $"signature-{signature.Id}.sig";
}
