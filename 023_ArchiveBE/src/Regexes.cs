/*
 * A shared regex that matches a whole string of exactly 40 hex digits, in either case.
 */
using System.Text.RegularExpressions;

namespace Archive.BE;

public static partial class Regexes {
    [GeneratedRegex("^[a-fA-F0-9]{40}$")]
    public static partial Regex Sha1Hex();
}
