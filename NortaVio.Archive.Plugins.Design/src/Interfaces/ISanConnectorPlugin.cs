// A plugin that hands processed containers (signatures, document, status) over to an external storage system.
using CSharpFunctionalExtensions;
using NortaVio.Archive.Plugins.Design.Models;

namespace NortaVio.Archive.Plugins.Design.Interfaces;

public interface ISanConnectorPlugin : IPlugin
{
    Task<Result> ProcessAsync(Container container);
}
