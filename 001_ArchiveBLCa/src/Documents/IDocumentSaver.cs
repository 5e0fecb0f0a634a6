/*
 * Asynchronously saves the document described by a save request.
 */
using Archive.BE.RequestModels;

namespace Archive.BL.Ca.Documents;

public interface IDocumentSaver
{
    Task SaveAsync(SaveDocumentRequest request);
}
