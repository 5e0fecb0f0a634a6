/*
 * Wraps a provider-specific connection string and reports a default target name from it.
 */
namespace Archive.Config.Models;

internal interface IConnectionString
{
    string Get();

    string GetDefaultTarget();
}
