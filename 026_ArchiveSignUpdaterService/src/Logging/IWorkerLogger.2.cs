using Archive.Configuration.Options;
using Archive.Enums;
using Archive.Logger;
using NortaVio.Archive.Configuration.Management.Logging;

namespace Archive.SignUpdaterService.Logging;

/// <summary>
/// Logger for the signature update worker; options-change logging comes through
/// IOptionsManagerLogger for SignatureEnhancementOptions.
/// </summary>
public interface IWorkerLogger : IOptionsManagerLogger<SignatureEnhancementOptions>,
	IBaseLogger
{
	/// <summary>
	/// Begin and End take the same status pair so the two entries of one reset can be matched.
	/// </summary>
	void InformationContainerResetBegin(DocumentEnums.ContainerStatus oldStatus,
		DocumentEnums.ContainerStatus newStatus);

	void InformationContainerResetEnd(DocumentEnums.ContainerStatus oldStatus,
		DocumentEnums.ContainerStatus newStatus);

	void InformationApplicationReloadRequested(string message);

	void WarningReachedFunctionEnd(string functionName);
}
