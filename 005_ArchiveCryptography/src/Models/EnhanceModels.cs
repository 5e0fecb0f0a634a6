namespace Archive.Cryptography.Models;

/// <summary>
/// Holder of the enhancement models, imported with using static.
/// </summary>
public static class EnhanceModels
{
}
