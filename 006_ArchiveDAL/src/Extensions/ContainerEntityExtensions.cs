/*
 * Maps a loaded ContainerEntity to the full Container domain object or to the lighter
 * ContainerMetadataView, and both share one metadata conversion and one archive-state rule. Both
 * mappings need related data included by the query and throw MissingIncludeException when a
 * required navigation is null. The archive state is worked out against the local clock at mapping
 * time, not read from storage.
 */
using Archive.BE.Auth;
using Archive.BE.File;
using Archive.DAL.Base.Entitys;
using Archive.DAL.Common.Exceptions;
using static Archive.Enums.DocumentEnums;

namespace Archive.DAL.Extensions;

internal static class ContainerEntityExtensions
{
    /// <summary>
    /// SourceSystem and Metadata are checked first, so a query that did not include them fails with
    /// a named error instead of a null dereference further down.
    /// </summary>
    internal static Container ToDomainObject(this ContainerEntity entity)
    {
        if (entity.SourceSystem is null)
        {
            throw MissingIncludeException.From(nameof(ContainerEntity), nameof(ContainerEntity.SourceSystem));
        }

        if (entity.Metadata is null)
        {
            throw MissingIncludeException.From(nameof(ContainerEntity), nameof(ContainerEntity.Metadata));
        }

        // Signatures and Hashes stay null and SignedDocumentStatus is None. For a container that
        // is not deleted, the earliest signature UpdateDate is taken, so at least one signature
        // must be loaded. A deleted container gets the default date.
        var domain = new Container
        {
            Id = entity.Id,
            Name = entity.DocumentName,
            SourceSystem = new SourceSystemQuickLook() { Id = entity.SourceSystem.Id, Name = entity.SourceSystem.Name },
            Storage = new StorageQuickLook() { Id = entity.StorageId, Name = entity.Storage.Name },
            SaveType = entity.SaveType,
            Status = entity.Status,
            DocumentType = entity.DocumentType,
            ISCreateDate = entity.SourceSystemCreateDate,
            StructureName = entity.StructureName,
            ModifiedDate = entity.Modified ?? entity.Created,
            CreateDate = entity.Created,
            SignatureUpdateDate = entity.IsDeleted ? default : entity.Signatures.Min(d => d.UpdateDate),
            ArchiveUntilDate = entity.ArchiveUntil,
            Signatures = null,
            Hashes = null,
            IsArchived = IsArchived(entity, DateTime.Now),
            UseArchiveCa = false,
            SignedDocumentStatus = SignedDocumentStatus.None,
            Metadata = entity.Metadata.ToDomain()
        };

        return domain;
    }

    public static ContainerMetadataView ToMetadataView(this ContainerEntity entity)
    {
        if (entity.Metadata is null)
        {
            throw MissingIncludeException.From("ContainerMetadataEntity", nameof(ContainerEntity.Metadata));
        }

        var view = new ContainerMetadataView
        {
            Id = entity.Id,
            Name = entity.DocumentName,
            Status = entity.Status,
            IsArchived = IsArchived(entity, DateTime.Now),
            StorageId = entity.StorageId,
            Metadata = entity.Metadata.ToDomain()
        };

        return view;
    }

    private static ContainerMetadata ToDomain(this ContainerMetadataEntity entity)
    {
        return new ContainerMetadata
        {
            Key = entity.Key,
            Value = entity.Value
        };
    }

    /// <summary>
    /// Keys must be unique, because ToDictionary throws ArgumentException on a repeated key.
    /// </summary>
    private static Dictionary<string, string> ToDomain(this List<ContainerMetadataEntity> entities)
    {
        return entities.Select(x => x.ToDomain()).ToDictionary(x => x.Key, y => y.Value);
    }

    /// <summary>
    /// InformationStorage containers always count as archived. InformationSystem containers count
    /// only while ArchiveUntil is later than now: ArchiveUntil one day ahead gives true, and one
    /// day past gives false. Any other save type gives false.
    /// </summary>
    private static bool IsArchived(ContainerEntity container, DateTime now)
    {
        if (container.SaveType == ContainerSaveType.InformationStorage)
        {
            return true;
        }

        if (container.SaveType == ContainerSaveType.InformationSystem)
        {
            return container.ArchiveUntil > now;
        }

        return false;
    }
}
