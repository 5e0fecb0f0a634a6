/*
 * Logs container repository events, adding a source-generated information message about container
 * changes to the logging inherited from DalBaseLogger.
 */
using Archive.DAL.Common.Logging;
using static Archive.Enums.DocumentEnums;
using Microsoft.Extensions.Logging;

namespace Archive.DAL.DocumentRepository.Logging
{
  public partial class ContainerRepositoryLogger : DalBaseLogger<ContainerRepositoryLogger>, IContainerRepositoryLogger
  {
    private readonly ILogger<ContainerRepositoryLogger> _logger;

    public ContainerRepositoryLogger(ILogger<ContainerRepositoryLogger> logger)
      : base(logger)
    {
      _logger = logger;
    }

    /// <summary>
    /// The logging source generator writes the body of this partial method; containerId and changes
    /// fill the message placeholders under event id 0x2000.
    /// </summary>
    [LoggerMessage(
      EventId = 0x2000,
      Level = LogLevel.Information,
      Message = "Container {containerId} was changed. Changes: {changes}")]
    public partial void InformationContainerChanged(string containerId, string changes);
  }
}
