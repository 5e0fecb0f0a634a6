// A signature handed to plugins: its encoded bytes and when it expires (default when unknown).
namespace NortaVio.Archive.Plugins.Design.Models;

public class Signature(byte[] raw, DateTimeOffset expires)
{
    public byte[] Raw { get; } = raw;

    public DateTimeOffset Expires { get; } = expires;
}
