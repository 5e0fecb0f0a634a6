/*
 * Builds a new ContainerEntity for insertion from a Container, together with its first history
 * record, its signature rows and its metadata rows, all tied to the container's Id. Created and
 * the history date come from the local clock, and Status always starts as Uploaded.
 */
using Archive.BE.File;
using Archive.DAL.Base.Entitys;
using static Archive.Enums.DocumentEnums;

namespace Archive.DAL.Extensions;

public static class ContainerExtensions
{
    public static ContainerEntity ToEntity(this Container container)
    {
        // Signatures and Hashes are paired by position: signature i is stored with Hashes[i], so
        // Hashes must be non-null and at least as long as Signatures. Every signature row gets the
        // same SignatureUpdateDate.
        return new ContainerEntity
        {
            Id = container.Id,
            ArchiveUntil = container.ArchiveUntilDate,
            Created = DateTime.Now,
            SourceSystemId = container.SourceSystem.Id,
            SaveType = container.SaveType,
            DocumentName = container.Name,
            DocumentType = container.DocumentType,
            StructureName = container.StructureName,
            SourceSystemCreateDate = container.ISCreateDate,
            HistoryRecords =
            [
                new DocumentHistoryEntity
                {
                    DocumentId = container.Id,
                    SourceSystemId = container.SourceSystem.Id,
                    Action = "Контейнер создан",
                    ActionDate = DateTime.Now
                }
            ],
            Signatures = container.Signatures.Select((d, i) => new SignatureEntity()
            {
                DocumentHash = container.Hashes![i],
                DocumentSign = d,
                DocumentId = container.Id,
                UpdateDate = container.SignatureUpdateDate
            }).ToList(),
            Status = ContainerStatus.Uploaded,
            StorageId = container.Storage.Id,
            Metadata = container.Metadata.ToMetadataEntity(container.Id)
        };
    }

    /// <summary>
    /// Turns each key/value pair into a row that carries the owning container's Id, and an empty
    /// dictionary gives an empty list.
    /// </summary>
    public static List<ContainerMetadataEntity> ToMetadataEntity(this Dictionary<string, string> domain, Guid containerId)
    {
        return domain.Select(x => new ContainerMetadataEntity
        {
            Key = x.Key,
            Value = x.Value,
            ContainerId = containerId
        }).ToList();
    }
}
