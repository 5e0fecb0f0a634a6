/*
 * Writes debug messages for looking up users and superusers by certificate thumbprint. The
 * LoggerMessage source generator supplies the bodies of the partial methods, and each one logs
 * under a fixed event id at Debug level.
 */
using Microsoft.Extensions.Logging;
using Archive.Logger;
using System.Runtime.CompilerServices;

namespace Archive.DAL.Logging;

public partial class NotificationRepositoryLogger : BaseLogger<NotificationRepositoryLogger>, INotificationRepositoryLogger
{
	/// <summary>
	/// The generated method bodies log through this ILogger field, so it has to stay in the class
	/// for them to compile.
	/// </summary>
	private readonly ILogger<NotificationRepositoryLogger> _logger;
	
	public NotificationRepositoryLogger(ILogger<NotificationRepositoryLogger> logger) : base(logger)
	{
		_logger = logger;
	}

	/// <summary>
	/// This class uses event ids 4096 to 4099, and CertificateRepositoryLogger declares the same
	/// ids and texts.
	/// </summary>
	[LoggerMessage(4096, LogLevel.Debug, "User not found with thumbprint \"{certificateThumbprint}\".")]
	public partial void DebugUserNotFound(string certificateThumbprint);

	[LoggerMessage(4097, LogLevel.Debug, "Superuser not found with thumbprint \"{certificateThumbprint}\".")]
	public partial void DebugSuperuserNotFound(string certificateThumbprint);

	[LoggerMessage(4098, LogLevel.Debug, "Found source system with id = {userId}, name = \"{userName}\".")]
	public partial void DebugUserFound(int userId, string userName);

	[LoggerMessage(4099, LogLevel.Debug, "Found superuser with thumbprint = \"{certificateThumbprint}\".")]
	public partial void DebugSuperuserFound(string certificateThumbprint);
}
