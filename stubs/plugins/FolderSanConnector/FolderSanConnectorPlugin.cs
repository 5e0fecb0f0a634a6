// Stand-in SAN-connector plugin: writes each container it is handed (id, status, document, signatures) as <id>.json into the "Folder" parameter's folder.
using System.Text.Json;
using CSharpFunctionalExtensions;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Design.Models;

namespace FolderSanConnector;

public class FolderSanConnectorPlugin : ISanConnectorPlugin
{
    private string _folder;

    public void Initialize(Dictionary<string, string> parameters)
    {
        _folder = parameters["Folder"];
        Directory.CreateDirectory(_folder);
    }

    public async Task<Result> ProcessAsync(Container container)
    {
        await File.WriteAllTextAsync(Path.Combine(_folder, $"{container.Id}.json"), JsonSerializer.Serialize(container));
        return Result.Success();
    }
}
