// Stand-in document-storage plugin: keeps each document as a file in the "Folder" parameter's folder; the external path is the file's name there.
using CSharpFunctionalExtensions;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Design.Models;

namespace FolderDocumentStorage;

public class FolderDocumentStoragePlugin : IDocumentStoragePlugin
{
    private string _folder;

    public void Initialize(Dictionary<string, string> parameters)
    {
        _folder = parameters["Folder"];
        Directory.CreateDirectory(_folder);
    }

    public Result<string> Save(Container container)
    {
        var externalPath = container.Id.ToString();
        File.WriteAllBytes(Path.Combine(_folder, externalPath), container.Document.Raw);
        return externalPath;
    }

    public Result<Document> Get(string externalPath)
    {
        var path = Path.Combine(_folder, externalPath);
        return File.Exists(path)
            ? new Document(File.ReadAllBytes(path))
            : Result.Failure<Document>($"Document \"{externalPath}\" not found.");
    }

    public Result Delete(string externalPath)
    {
        var path = Path.Combine(_folder, externalPath);
        if (!File.Exists(path))
            return Result.Failure($"Document \"{externalPath}\" not found.");

        File.Delete(path);
        return Result.Success();
    }
}
