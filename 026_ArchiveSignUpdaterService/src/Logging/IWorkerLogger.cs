/*
 * Declares the logging contract the sign-updater worker uses: the options-manager and base log
 * calls, plus four service-specific messages for container resets, reload requests and reaching a
 * function's end.
 */
#region

using Archive.Configuration.Options;
using static Archive.Enums.DocumentEnums;
using Archive.Logger;
using NortaVio.Archive.Configuration.Management.Logging;

#endregion

namespace Archive.SignUpdaterService.Logging;

public interface IWorkerLogger : IOptionsManagerLogger<SignatureEnhancementOptions>, IBaseLogger
{
    public void InformationContainerResetBegin(ContainerStatus oldStatus, ContainerStatus newStatus);
    public void InformationContainerResetEnd(ContainerStatus oldStatus, ContainerStatus newStatus);
    public void InformationApplicationReloadRequested(string message);
    public void WarningReachedFunctionEnd(string functionName);
}
