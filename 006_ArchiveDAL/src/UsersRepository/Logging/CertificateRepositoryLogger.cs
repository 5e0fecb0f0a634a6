/*
 * Writes debug messages for certificate-thumbprint lookups of users and superusers. The
 * LoggerMessage source generator fills in each partial method and logs through the _logger field.
 * The event ids 4096 to 4099 and their texts are the same as in NotificationRepositoryLogger, so
 * the id alone does not show which repository logged an entry.
 */
using Microsoft.Extensions.Logging;
using Archive.Logger;
using System.Runtime.CompilerServices;

namespace Archive.DAL.UsersRepository.Logging;

public partial class CertificateRepositoryLogger : BaseLogger<CertificateRepositoryLogger>, ICertificateRepositoryLogger
{
	private readonly ILogger<CertificateRepositoryLogger> _logger;
	
	public CertificateRepositoryLogger(ILogger<CertificateRepositoryLogger> logger) : base(logger)
	{
		_logger = logger;
	}

	[LoggerMessage(4096, LogLevel.Debug, "User not found with thumbprint \"{certificateThumbprint}\".")]
	public partial void DebugUserNotFound(string certificateThumbprint);

	[LoggerMessage(4097, LogLevel.Debug, "Superuser not found with thumbprint \"{certificateThumbprint}\".")]
	public partial void DebugSuperuserNotFound(string certificateThumbprint);

	/// <summary>
	/// The found user is logged as a source system, with its numeric id and its name.
	/// </summary>
	[LoggerMessage(4098, LogLevel.Debug, "Found source system with id = {userId}, name = \"{userName}\".")]
	public partial void DebugUserFound(int userId, string userName);

	[LoggerMessage(4099, LogLevel.Debug, "Found superuser with thumbprint = \"{certificateThumbprint}\".")]
	public partial void DebugSuperuserFound(string certificateThumbprint);
}
