/*
 * Holds the superuser account and guards its two editable values. The name is trimmed and must not
 * be blank. The certificate thumbprint is trimmed, lowercased and must be exactly 40 hex digits
 * before it is stored.
 */
using System;
using System.Text.RegularExpressions;

namespace Archive.BE.Auth;

public partial class Superuser
{
    /// <summary>
    /// Идентификатор суперпользователя
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Имя суперпользователя
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Объект сертификата
    /// </summary>
    public Certificate Certificate { get; set; }

    /// <summary>
    /// Установить отпечаток в сертификате учётной записи суперпользователя
    /// </summary>
    /// <param name="thumbprint">Отпечаток</param>
    public void SetThumbprint(string thumbprint)
    {
        // Normalizing before validation lets padded or uppercase input pass: "  AB12…" (40 hex
        // digits) is stored as "ab12…". The argument must not be null, since Trim is called on it
        // first.
        var normalizedThumbprint = thumbprint.Trim().ToLower();

        if (!IsValidThumbprint(normalizedThumbprint))
            throw new InvalidOperationException("Unable to set superuser certificate thumbprint: invalid thumbprint format.");

        // Certificate must already be assigned, because the value is written into the existing
        // certificate object. On invalid input the exception is thrown first, so the stored
        // thumbprint stays unchanged.
        Certificate.Thumbprint = normalizedThumbprint;
    }

    /// <summary>
    /// Установить имя суперпользователя
    /// </summary>
    /// <param name="name">Имя</param>
    public void SetName(string name)
    {
        var normalizedName = name.Trim();

        // Checked after trimming, so a name of only spaces is rejected and Name keeps its previous
        // value.
        if (string.IsNullOrWhiteSpace(normalizedName))
            throw new InvalidOperationException($"Unable to set superuser name: name cannot be empty.");

        Name = normalizedName;
    }

    [GeneratedRegex("^[a-fA-F0-9]{40}$")]
    private static partial Regex ValidThumbprintRegex();

    /// <summary>
    /// Accepts either letter case but does not trim, so untrimmed input fails here even though
    /// SetThumbprint would accept it.
    /// </summary>
    public static bool IsValidThumbprint(string input) => !string.IsNullOrWhiteSpace(input) && ValidThumbprintRegex().IsMatch(input);

}
