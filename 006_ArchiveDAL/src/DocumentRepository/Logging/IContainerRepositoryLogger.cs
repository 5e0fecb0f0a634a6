/*
 * Extends the base DAL and general logger contracts with one message reporting container changes,
 * both passed as strings.
 */
using Archive.DAL.Common.Logging;
using Archive.Logger;

namespace Archive.DAL.DocumentRepository.Logging;

public interface IContainerRepositoryLogger : IDalBaseLogger, IBaseLogger
{
    void InformationContainerChanged(string containerId, string changes);
}
