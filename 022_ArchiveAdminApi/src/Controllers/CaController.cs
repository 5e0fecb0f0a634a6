/*
 * Serves the certificate-authority archive endpoints: downloading a stored document on its own or
 * zipped with its signatures, and listing, adding and updating database links. Each action runs
 * guard helpers before it touches any data. RequireArchiveCa checks the feature option and the
 * license, and the inherited RequireSuperuser limits the database actions to superusers.
 * RequireStorageClaim checks the caller's rights on the document's storage. A guard that fails
 * returns false and puts a ready ActionResult in its out parameter, which the action returns
 * unchanged. The database manager, document manager factory and request validator are required
 * only when the feature option is on.
 */
using System.IO;
using System.IO.Compression;
using System.Net.Mime;
using System.Threading.Tasks;
using Archive.Common.Utilities;
using Archive.Common.Utilities.License;
using Archive.Common.Utilities.License.ArchiveCa;
using Archive.Common.Utilities.Mime;
using Archive.Configuration.Options;
using Archive.BE.Ca.Databases;
using Archive.BE.File;
using Archive.BL.Ca.Databases;
using Archive.BL.Ca.Databases.Models;
using Archive.BL.DocumentLogic;
using Archive.BL.FormValidationLogic;
using Archive.DAL.Extensions;
using Archive.Enums.Policys;
using Archive.Web.Common.Base;
using Archive.Web.Common.Utilities;
using Archive.Web.Model.BaseWebModels;
using Archive.Web.Model.Models.Ca.Databases;
using Archive.Web.Model.Validators.Ca;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Archive.AdminApi.Controllers
{
    [ApiController]
    [Route("api/ca")]
    public class CaController : BaseApiController
    {
        /// <summary>
        /// Fallback content type for a container with no DocumentType. It is used both for the
        /// download header and for the extension lookup in the zip entry name.
        /// </summary>
        private const string DefaultDocumentMimeType = MediaTypeNames.Application.Octet;

        private readonly IFormValidationBl _formValidationBl;
        private readonly IDocumentSearchBl _docSearchBl;
        private readonly ILicenseManager<CaLicenseInfo> _caLicenseManager;
        private readonly IDatabaseManager _databaseManager;
        private readonly ArchiveCaOptions _archiveCaOptions;
        private readonly IDocumentManagerFactory _documentManagerFactory;
        private readonly ILogger<CaController> _logger;
        private readonly IDatabaseApiRequestValidator _databaseApiRequestValidator;

        /// <summary>
        /// The last three dependencies default to null. When UseArchiveCa is on, a missing one
        /// throws ArgumentNullException at construction; when it is off, the fields stay null. The
        /// actions that use the database manager or the validator all call RequireArchiveCa before
        /// reaching them.
        /// </summary>
        public CaController(
            IHttpContextAccessor contextAccessor, 
            IFormValidationBl formValidationBl, 
            IDocumentSearchBl docSearchBl, 
            ILicenseManager<CaLicenseInfo> caLicenseManager,
            ILogger<CaController> archiveLogger,
            IOptions<ArchiveCaOptions> archiveCaOptions,
            IDatabaseManager? databaseManager = null,
            IDocumentManagerFactory? documentManagerFactory = null,
            IDatabaseApiRequestValidator? databaseApiRequestValidator = null) 
            : base(contextAccessor)
        {
            _formValidationBl = formValidationBl;
            _docSearchBl = docSearchBl;
            _caLicenseManager = caLicenseManager;
            _logger = archiveLogger;
            _archiveCaOptions = archiveCaOptions.Value;
            if (_archiveCaOptions.UseArchiveCa)
            {
                _databaseManager = databaseManager ?? throw new ArgumentNullException(nameof(databaseManager));
                _documentManagerFactory = documentManagerFactory ?? throw new ArgumentNullException(nameof(documentManagerFactory));
                _databaseApiRequestValidator = databaseApiRequestValidator ?? throw new ArgumentNullException(nameof(databaseApiRequestValidator));
            }
        }

        [HttpGet]
        [Route("documents/{id}/content")]
        public async Task<ActionResult> GetDocumentCaAsync(Guid id)
        {
            // Feature and license are checked before the storage lookup, so a disabled subsystem
            // answers 400 even for unknown ids.
            if (!RequireArchiveCa(out var ar))
                return ar;

            // Resolves the storage that holds the document; a null result becomes a 404 inside
            // RequireStorageClaim.
            var stId = await _formValidationBl.GetStorageIdOrDefaultAsync(id);
            if (!RequireStorageClaim(stId, ClaimEnum.Download, out ar))
                return ar;

            var doc = await _docSearchBl.GetContainerAsync(id);
            // A null stream means the content cannot be read, and the action answers 404 with the
            // DocumentNotAvailable code.
            var documentStream = await _docSearchBl.GetDocumentCaAsync(id);
            if (documentStream == null)
                return NotFound(
                    HandlerResult<object>.Failure("DocumentNotAvailable", "Документ не существует или недоступен.")
                    );

            // Streams the content with the container's stored MIME type, and uses the container
            // name as the download file name.
            return File(
                documentStream,
                doc.DocumentType ?? DefaultDocumentMimeType,
                doc.Name
            );
        }

        [HttpGet]
        [Route("{id}")]
        public async Task<ActionResult> GetEverything(Guid id)
        {
            // Resolves the storage with the second argument set to true; the Download claim is
            // then checked the same way as for a single document.
            var stId = await _formValidationBl.GetStorageIdOrDefaultAsync(id, true);
            if (!RequireStorageClaim(stId, ClaimEnum.Download, out var ar))
                return ar;

            // The document stream is fetched first, so an unavailable document returns 404 before
            // the container and signatures are loaded.
            var documentStream = await _docSearchBl.GetDocumentCaAsync(id);
            if (documentStream == null)
                return NotFound(
                    HandlerResult<object>.Failure("DocumentNotAvailable", "Документ не существует или недоступен.")
                    );

            var container = await _docSearchBl.GetContainerAsync(id);

            var signatures = await _docSearchBl.GetSignatures(id);

            byte[] bytes;
            // The whole archive is built in memory and returned as a byte array, so memory use
            // grows with the document size plus all signatures.
            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen is true so the memory stream survives the archive's disposal. The zip
                // central directory is written only when the archive is disposed, so ToArray must
                // run after this block ends.
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    var extension = MimeTypeExtensionMap.GetExtension(container.DocumentType ?? DefaultDocumentMimeType);
                    // The document entry is always named document plus the extension mapped from
                    // the stored type; the container name is used only for the zip file itself.
                    var fileName = $"document{extension}";
                    var docEntry = archive.CreateEntry(fileName, CompressionLevel.Fastest);
                    using (var zipStream = docEntry.Open())
                    {
                        documentStream.CopyTo(zipStream);
                    }

                    // Adds one entry per signature, named by SignatureProcessor.GetFilename and
                    // holding its Raw bytes. If two signatures produce the same name, CreateEntry
                    // adds both entries under that name.
                    foreach (var signature in signatures)
                    {
                        var sigFileName = SignatureProcessor.GetFilename(signature);
                        ZipArchiveEntry sigEntry = archive.CreateEntry(sigFileName, CompressionLevel.Fastest);
                        using var zipStream = sigEntry.Open();
                        
                        zipStream.Write(signature.Raw, 0, signature.Raw.Length);
                    }
                }

                bytes = memoryStream.ToArray();
            }

            // For example, a container named Report yields the download Report.zip.
            return File(bytes, "application/zip", $"{container.Name}.zip");
        }

        [HttpGet]
        [Route("databases")]
        public async Task<ActionResult<HandlerResult<IEnumerable<DbLink>>>> GetDatabasesAsync()
        {
            if (!RequireArchiveCa(out var ar))
                return ar;
            
            if (!RequireSuperuser(out ar))
            {
                // The logged id is null when the current user has no source system.
                _logger.LogError("Попытка несанкционированного доступа к подсистеме Архив УЦ. Идентификатор пользователя: {@userId}.", CurrentUser.SourceSystem?.Id);
                return ar;
            }

            // Availability is refreshed before the links are read, so the returned links carry the
            // freshly checked state.
            await _databaseManager.UpdateDbAvailabilitiesAsync();
            var dbLinks = await _databaseManager.GetDbLinksAsync();

            return Ok(HandlerResult<IEnumerable<DbLink>>.Success(dbLinks));
        }

        [HttpPost]
        [Route("databases/active")]
        public async Task<ActionResult<HandlerResult<int>>> ChangeActiveDatabase(string connectionString)
        {
            if (!RequireArchiveCa(out var ar))
                return ar;

            if (!RequireSuperuser(out ar))
            {
                _logger.LogError("Попытка несанкционированного доступа к подсистеме Архив УЦ. Идентификатор пользователя: {@userId}.", CurrentUser.SourceSystem?.Id);
                return ar;
            }

            // The connection string is a simple parameter with no route slot, so it binds from the
            // query string. It is stored as a new link, and the new link's id is returned in the
            // success body.
            var id = await _databaseManager.AddDbLinkAsync(
                new()
                {
                    ConnectionString = connectionString
                }
                );

            return Ok(HandlerResult<int>.Success(id));
        }

        [HttpPut]
        [Route("databases")]
        public async Task<ActionResult<HandlerResult<object>>> UpdateDatabaseAsync([FromBody]DatabaseUpdateApiRequest request)
        {
            if (!RequireArchiveCa(out var ar))
                return ar;

            if (!RequireSuperuser(out ar))
            {
                _logger.LogError("Попытка несанкционированного доступа к подсистеме Архив УЦ. Идентификатор пользователя: {@userId}.", CurrentUser.SourceSystem?.Id);
                return ar;
            }

            // Validation runs only after both guards pass. On failure its prebuilt FailResult is
            // returned; otherwise the ValidatedRequest, not the raw request, is saved.
            var validationResult = await _databaseApiRequestValidator.ValidateUpdateAsync(request);
            if (!validationResult.IsValid)
                return validationResult.FailResult!;
            
            await _databaseManager.UpdateDbLink(validationResult.ValidatedRequest!);

            return NoContent();
        }
        
        /// <summary>
        /// Returns false with a 400 result when the subsystem is disabled or its license check
        /// fails. The option is checked first, so license details are logged only when the
        /// subsystem is on.
        /// </summary>
        private bool RequireArchiveCa(out ActionResult fail)
        {
            if (!_archiveCaOptions.UseArchiveCa)
            {
                fail = BadRequest(HandlerResult<object>.Failure("CaNotAvailable", "Подсистема Архив УЦ не активна."));
                return false;
            }

            if (!_caLicenseManager.CheckLicense())
            {
                _logger.LogError("Лицензия на подсистему Архив УЦ недействительна. Подробности: {info}.", _caLicenseManager.GetLicenseAdditionalInfo());
                fail = BadRequest(HandlerResult<object>.Failure("LicenseError", "Лицензия не введена или недействительна."));
                return false;
            }

            // On success the out value is null; callers read it only when the method returns
            // false.
            fail = null!;
            return true;
        }

        /// <summary>
        /// Checks run in order. No storage gives 404, and a storage outside the user's list gives
        /// the same 404, so it looks just like a missing one. A missing claim gives 403 unless the
        /// user is a superuser or can manage that storage. Example: a non-superuser with storage 5
        /// in StorageIds, no Download claim and 5 not in Manageable is logged and forbidden.
        /// </summary>
        private bool RequireStorageClaim(int? stId, ClaimEnum claim, out ActionResult fail)
        {
            if (!stId.HasValue)
            {
                fail = NotFound(
                    HandlerResult<object>.Failure(
                        "StorageDoesntExist", "Хранилище не существует или недоступно."
                        ));
                return false;
            }

            if (!CurrentUser.IsSuperUser && !CurrentUser.StorageIds.Contains(stId.Value))
            {
                fail = NotFound(
                    HandlerResult<object>.Failure(
                        "StorageDoesntExist", "Хранилище не существует или недоступно."
                        ));
                return false;
            }

            if (!CurrentUser.IsSuperUser
                && !CurrentUser.HasClaim(stId.Value, claim)
                && !CurrentUser.Manageable.Contains(stId.Value))
            {
                _logger.LogError(
                    "Попытка несанкционированного доступа к хранилищу {@storageId} от пользователя {@userName} с идентификатором {@userId}.",
                    stId,
                    CurrentUser.SourceSystem.Name,
                    CurrentUser.SourceSystem.Id
                );
                fail = Forbid();
                return false;
            }

            fail = null!;
            return true;
        }
    }
}
