/*
 * Holds the scheme name shared by the handler, the principal and the ticket.
 */
namespace Archive.Web.Common.Authentication;

public static class CertificateAuthenticationDefaults
{
	public const string AuthenticationScheme = "Certificate";
}
