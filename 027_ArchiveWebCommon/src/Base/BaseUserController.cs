/*
 * Base controller that exposes a route returning a summary of the authenticated caller, built from
 * CurrentUser.
 */
using Archive.BE.Auth;
using Archive.Web.Model.BaseWebModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Archive.Web.Common.Base
{
	public abstract class BaseUserController : BaseApiController
	{
		protected BaseUserController(IHttpContextAccessor? contextAccessor)
			: base(contextAccessor)
		{
		}

		[HttpGet]
		[Route("current")]
		public ActionResult<HandlerResult<ArchivePrincipalQuickLook>> GetCurrentUser()
		{
			// The ArchivePrincipalQuickLook constructor decides which fields of the principal
			// appear in the response.
			return Ok(HandlerResult<ArchivePrincipalQuickLook>.Success(new ArchivePrincipalQuickLook(CurrentUser)));
		}
	}
}
