/*
 * Holds an application's name, configuration file path and module flags as read-only properties.
 */
namespace Archive.Config.Models;

internal class Application(
    string name,
    string configPath,
    AppModule module)
{
    public string Name { get; } = name;
    public string ConfigPath { get; } = configPath;
    public AppModule Module { get; } = module;
}
