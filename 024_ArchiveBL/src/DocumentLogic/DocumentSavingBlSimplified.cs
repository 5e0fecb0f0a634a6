/*
 * Stores a container under a fresh id with current timestamps, then sets its status to Uploaded
 * with a history entry and returns the new id.
 */
using Archive.BE.File;
using Archive.DAL.DocumentRepository;
using static Archive.Enums.DocumentEnums;

namespace Archive.BL.DocumentLogic;

public class DocumentSavingBlSimplified(IContainerRepository documentRepo): IDocumentSavingBlSimplified
{
    
    public async ValueTask<Guid> SaveIncomeDocumentSimplified(Container container)
    {
        container.ISCreateDate = DateTime.Now;
        container.SignatureUpdateDate = DateTime.Now;
        // Any Id supplied by the caller is replaced.
        container.Id = Guid.NewGuid();
        container.ModifiedDate = DateTime.Now;

        await documentRepo.AddContainerAsync(container);
        await documentRepo.UpdateContainerStatusWithHistoryAsync(container.Id, ContainerStatus.Uploaded, "");

        return container.Id;
    }
}
