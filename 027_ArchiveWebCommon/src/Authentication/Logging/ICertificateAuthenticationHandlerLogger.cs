/*
 * Declares the log events the certificate handler writes, so that it depends on this abstraction
 * and not on the generated class.
 */
using Archive.Logger;

namespace Archive.Web.Common.Authentication.Logging;

public interface ICertificateAuthenticationHandlerLogger : IBaseLogger
{
	void DebugReceivedCertificate(string certificateThumbprint);

	void DebugUserAuthSuccess(int userId, string userName);

	void DebugSuperuserAuthSuccess();

	void ErrorNoCertificate();

	void ErrorCertificateNotFound(string certificateThumbprint);
}
