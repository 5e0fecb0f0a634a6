/*
 * Implements the handler's logging interface with the LoggerMessage source generator, which writes
 * the bodies of the partial methods. Debug events use ids 4096–4098 and error events use
 * 16384–16385, which keeps the two levels in separate ranges.
 */
using Archive.Logger;
using Microsoft.Extensions.Logging;

namespace Archive.Web.Common.Authentication.Logging;

public partial class CertificateAuthenticationHandlerLogger : BaseLogger<CertificateAuthenticationHandlerLogger>, ICertificateAuthenticationHandlerLogger
{
	/// <summary>
	/// The generator finds this ILogger field and writes through it, since the partial methods take
	/// no logger parameter.
	/// </summary>
	private readonly ILogger<CertificateAuthenticationHandlerLogger> _logger;

	public CertificateAuthenticationHandlerLogger(ILogger<CertificateAuthenticationHandlerLogger> logger)
		: base(logger)
	{
		_logger = logger;
	}

	[LoggerMessage(
		EventId = 4096,
		Level = LogLevel.Debug,
		Message = "Got certificate with thumbprint \"{certificateThumbprint}\".")]
	public partial void DebugReceivedCertificate(string certificateThumbprint);

	[LoggerMessage(
		EventId = 4097,
		Level = LogLevel.Debug,
		Message = "Authentication successful of information system with id = {userId}, name = \"{userName}\".")]
	public partial void DebugUserAuthSuccess(int userId, string userName);

	[LoggerMessage(
		EventId = 4098,
		Level = LogLevel.Debug,
		Message = "Authentication successful of superuser.")]
	public partial void DebugSuperuserAuthSuccess();

	[LoggerMessage(
		EventId = 16384,
		Level = LogLevel.Error,
		Message = "No client certificate received.")]
	public partial void ErrorNoCertificate();

	[LoggerMessage(
		EventId = 16385,
		Level = LogLevel.Error,
		Message = "Information system authentication error. Client certificate not found with thumbprint \"{certificateThumbprint}\".")]
	public partial void ErrorCertificateNotFound(string certificateThumbprint);
}
