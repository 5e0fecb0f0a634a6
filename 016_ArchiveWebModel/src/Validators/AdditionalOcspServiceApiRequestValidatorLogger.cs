/*
 * Writes warning log entries when a caller tries to change or delete an extra CA service record
 * without rights. The source-generated methods write the entry itself, with the caller's
 * source-system id and name. The async wrappers first load the record by id and serialize it to
 * JSON with JsonOptions so that it is part of the message.
 */
using System.Text.Json;
using System.Threading.Tasks;
using Archive.DAL.Interfaces.Repositories;
using Archive.BE.Auth;
using Archive.Logger;
using Microsoft.Extensions.Logging;

namespace Archive.Web.Model.Validators;

public partial class AdditionalOcspServiceApiRequestValidatorLogger : BaseLogger<AdditionalOcspServiceApiRequestValidatorLogger>
{
    private readonly ILogger<AdditionalOcspServiceApiRequestValidatorLogger> _logger;

    public AdditionalOcspServiceApiRequestValidatorLogger(ILogger<AdditionalOcspServiceApiRequestValidatorLogger> logger) : base(logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// The source generator writes the body of this method, filling the placeholders by parameter
    /// name.
    /// </summary>
    [LoggerMessage(EventId = 12288, Level = LogLevel.Warning, Message = "Попытка несанкционированного изменения дополнительных служб УЦ {additionalService} пользователем {userName} (id: {userId}).")]
    public partial void WarningUnauthorizedChangeAttempt(int userId, string userName, string additionalService);

    public async Task WarningUnauthorizedChangeAttemptAsync(ArchivePrincipal user, IAdditionalOcspServiceRepository ocsps, System.Guid id)
    {
        // The level check comes first, so the repository read and the JSON serialization happen
        // only when warnings are enabled.
        if (_logger.IsEnabled(LogLevel.Warning))
        {
            var additionalService = await ocsps.GetByIdAsync(id);
            WarningUnauthorizedChangeAttempt(user.SourceSystem.Id, user.SourceSystem.Name, JsonSerializer.Serialize(additionalService, JsonOptions));
        }
    }

    [LoggerMessage(EventId = 12289, Level = LogLevel.Warning, Message = "Попытка несанкционированного удаления дополнительных служб УЦ {additionalService} пользователем {userName} (id: {userId}).")]
    public partial void WarningUnauthorizedDeleteAttempt(int userId, string userName, string additionalService);

    /// <summary>
    /// Works like the change wrapper, but writes the delete event.
    /// </summary>
    public async Task WarningUnauthorizedDeleteAttemptAsync(ArchivePrincipal user, IAdditionalOcspServiceRepository ocsps, System.Guid id)
    {
        if (_logger.IsEnabled(LogLevel.Warning))
        {
            var additionalService = await ocsps.GetByIdAsync(id);
            WarningUnauthorizedDeleteAttempt(user.SourceSystem.Id, user.SourceSystem.Name, JsonSerializer.Serialize(additionalService, JsonOptions));
        }
    }
}
