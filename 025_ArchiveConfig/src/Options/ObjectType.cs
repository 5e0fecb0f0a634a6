/*
 * Option object kinds; zero names no member.
 */
namespace Archive.Config.Options;

public enum ObjectType
{
    Superuser = 1
}
