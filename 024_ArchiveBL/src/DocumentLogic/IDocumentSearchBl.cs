/*
 * Read-side contract for containers. Search and count share the same ContainerSearch input.
 * Lookups cover status, a container by id, containers by hash or by a sample container,
 * signatures, history, and a stream through GetDocumentCaAsync.
 */
using Archive.BE.File;
using Archive.BE.RequestModels;
using Archive.BE.Signature;
using Archive.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Archive.BL.DocumentLogic
{
    public interface IDocumentSearchBl
    {
        Task<DocumentList> GetDocumentsAsync(ContainerSearch req);

        Task<long> CountContainersAsync(ContainerSearch req);

        Task<DocumentEnums.ContainerStatus> GetContainerStatusAsync(Guid id);

        Task<Container> GetContainerAsync(Guid docId);

        Task<IEnumerable<Container>> GetDocuments(byte[] hash);

        Task<IEnumerable<Signature>> GetSignatures(Guid docId);

        Task<DocumentHistory> GetDocumentHistory(Guid docId);

        Task<IEnumerable<Container>> GetDocuments(Container doc);

        Task<Stream> GetDocumentCaAsync(Guid id);
    }
}
