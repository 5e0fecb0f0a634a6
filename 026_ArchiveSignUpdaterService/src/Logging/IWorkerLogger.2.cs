using Archive.Configuration.Options;
using Archive.Logger;
using NortaVio.Archive.Configuration.Management.Logging;

namespace Archive.SignUpdaterService.Logging;

/// <summary>
/// Logger for the signature update worker; options-change logging comes through
/// IOptionsManagerLogger for SignatureEnhancementOptions.
/// </summary>
public partial interface IWorkerLogger : IOptionsManagerLogger<SignatureEnhancementOptions>,
	IBaseLogger
{
}
