// A container as plugins see it: id, signatures, signed document and status.
namespace NortaVio.Archive.Plugins.Design.Models;

public class Container(Guid id, List<Signature> signatures, Document document, ContainerStatus status)
{
    public Guid Id { get; } = id;

    public List<Signature> Signatures { get; } = signatures;

    public Document Document { get; } = document;

    public ContainerStatus Status { get; } = status;
}
