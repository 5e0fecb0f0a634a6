// A plugin that keeps document content outside the archive database, addressed by the external path Save returns.
using CSharpFunctionalExtensions;
using NortaVio.Archive.Plugins.Design.Models;

namespace NortaVio.Archive.Plugins.Design.Interfaces;

public interface IDocumentStoragePlugin : IPlugin
{
    Result<string> Save(Container container);

    Result<Document> Get(string externalPath);

    Result Delete(string externalPath);
}
