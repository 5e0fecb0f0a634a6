// A plugin the archive loads from its plugins folder and initializes with the parameters of its configuration.
namespace NortaVio.Archive.Plugins.Design.Interfaces;

public interface IPlugin
{
    void Initialize(Dictionary<string, string> parameters);
}
