// Signed document content handed to plugins.
namespace NortaVio.Archive.Plugins.Design.Models;

public class Document(byte[] raw)
{
    public byte[] Raw { get; } = raw;
}
