/*
 * Authenticates a request by its TLS client certificate. The handler resolves
 * ICertificateValidationBl from the request's services and checks the certificate with it. On
 * success it builds an ArchivePrincipal that carries the source system, storage claims and
 * superuser data as properties. A missing certificate gives NoResult, and a rejected certificate
 * gives Fail with the thumbprint in the message.
 */
using Archive.BE.Auth;
using Archive.BL.AuthLogic;
using Archive.Web.Common.Authentication.Logging;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Diagnostics;
using System.Net.Mime;
using System.Text.Encodings.Web;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Archive.Web.Common.Authentication;

public class CertificateAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
	private readonly ICertificateAuthenticationHandlerLogger _logger;

	public CertificateAuthenticationHandler(
		IOptionsMonitor<AuthenticationSchemeOptions> options,
		ILoggerFactory loggerFactory,
		ICertificateAuthenticationHandlerLogger logger,
		UrlEncoder encoder)
		: base(options, loggerFactory, encoder)
	{
		_logger = logger;
	}

	protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
	{
		using var loggingFunctionScope = _logger.BeginFunctionScope(nameof(HandleAuthenticateAsync));
		_logger.DebugFunctionBegin(nameof(HandleAuthenticateAsync));

		var sw = Stopwatch.StartNew();
		// Resolved from the request scope on each call; the null-forgiving operator assumes the
		// service is registered.
		var validationLogic = Context.RequestServices.GetService<ICertificateValidationBl>()!;

		var clientCertificate = await Context.Connection.GetClientCertificateAsync();
		if (clientCertificate == null)
		{
			_logger.ErrorNoCertificate();
			// NoResult leaves the request unauthenticated without a failure, so authorization or
			// another scheme decides what follows.
			return AuthenticateResult.NoResult();
		}

		var certCheckResult = await validationLogic.CheckCertificate(clientCertificate);
		if (!certCheckResult.IsValid)
		{
			_logger.ErrorCertificateNotFound(clientCertificate.Thumbprint);
			_logger.DebugFunctionEnd(nameof(HandleAuthenticateAsync), false, sw.ElapsedMilliseconds);
			return AuthenticateResult.Fail(
				"Отпечаток сертификата не найден в системе: \"" + clientCertificate.Thumbprint + "\".");
		}

		// A valid check result with no SourceSystem is treated as the superuser case.
		if (certCheckResult.SourceSystem == null)
			_logger.DebugSuperuserAuthSuccess();
		else
			_logger.DebugUserAuthSuccess(certCheckResult.SourceSystem.Id, certCheckResult.SourceSystem.Name);

		// The principal is built with an empty claims list; access data travels in its own
		// properties, which controllers read through CurrentUser.
		var principal = new ArchivePrincipal([], CertificateAuthenticationDefaults.AuthenticationScheme)
		{
			SourceSystem = certCheckResult.SourceSystem,
			StorageClaims = certCheckResult.StorageClaims,
			IsSuperUser = certCheckResult.IsSuperUser,
			SuperuserId = certCheckResult.SuperuserId,
		};
		_logger.DebugFunctionEnd(nameof(HandleAuthenticateAsync), true, sw.ElapsedMilliseconds);

		return AuthenticateResult.Success(new AuthenticationTicket(principal, CertificateAuthenticationDefaults.AuthenticationScheme));
	}
}
