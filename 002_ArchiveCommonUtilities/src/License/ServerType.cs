/*
 * Main or additional server; the default value 0 matches neither member.
 */
namespace Archive.Common.Utilities.License;

public enum ServerType
{
    Main = 1,
    Additional = 2
}
