/*
 * Maps a history row to a display item, and shows a fixed fallback name when the row has no source
 * system.
 */
using Archive.BE.File;
using Archive.DAL.Base.Entitys;

namespace Archive.DAL.Extensions;

internal static class ContainerHistoryEntityExtensions
{
    internal static ContainerHistoryItem ToDomainObject(this DocumentHistoryEntity historyEntity)
    {
        return new ContainerHistoryItem()
        {
            ActionDate = historyEntity.ActionDate,
            ActionDetails = historyEntity.ActionDetails,
            ActionName = historyEntity.Action,
            SourceSystemName = historyEntity.SourceSystem?.Name ?? "ValdeTra.Архив"
        };
    }
}
