/*
 * Operations for storing and changing archived containers: save, update, force a status, delete,
 * and retry processing by id or by filters. Most take a nullable source system id. A pending count
 * can be limited to a list of storage ids.
 */
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.BE.RequestModels;
using Archive.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archive.BL.DocumentLogic;

public interface IDocumentSavingBL
{
    Task<Guid> SaveContainerAsync(Container doc, int ssId);

    Task<Guid> SaveIncomeHashAsync(Container doc, SourceSystem ss);

    Task SaveToArchiveCaAsync(SaveDocumentRequest request);

    Task UpdateDocumentAsync(Guid docId, Container doc, int? ssId);

    Task ForceUpdateDocumentAsync(Guid docId, int? ssId,
        DocumentEnums.ContainerStatus newStatus);

    Task DeleteAsync(Guid docId, int? ssId);

    Task RetryDocumentProcessingAsync(Guid docId, int? ssId);

    Task RetryDocumentProcessingAsync(Filters filters, int? ssId);

    Task<int> CountPending(List<int> storageIds = null);
}
