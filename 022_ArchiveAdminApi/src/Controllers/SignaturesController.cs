/*
 * Puts the inherited signatures controller logic on the api/signatures route and adds only a
 * constructor.
 */
using Archive.BL.DocumentLogic;
using Archive.BL.FormValidationLogic;
using Archive.Web.Common.Base;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Archive.AdminApi.Controllers;

[ApiController]
[Route("api/signatures")]
public class SignaturesController : SignaturesControllerCommon
{
    /// <summary>
    /// The base receives every injected service unchanged, and the typed logger files its entries
    /// under this controller's name.
    /// </summary>
    public SignaturesController(IHttpContextAccessor contextAccessor, IDocumentService documentService, IFormValidationBl formValidationBl, ILogger<SignaturesController> logger) : base(contextAccessor, documentService, formValidationBl, logger)
    {
    }
}
