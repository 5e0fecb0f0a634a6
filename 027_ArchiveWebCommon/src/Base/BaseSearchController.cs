using Archive.BE.File;
using Archive.BL.DocumentLogic;
using Archive.Enums.Policys;
using Archive.Web.Common.Attributes;
using Archive.Web.Model.BaseWebModels;
using Archive.Web.Model.Extensions;
using Archive.Web.Model.Models.DocumentModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Archive.Web.Common.Base
{
	/// <summary>
	/// Базовый контроллер для поиска.
	/// </summary>
	/// <typeparam name="TController"></typeparam>
	[ApiController]
	public class BaseSearchController<TController> : BaseApiController
	{
		/// <summary>
		/// Document search logic shared by both routes; the injected logger is not kept.
		/// </summary>
		private readonly IDocumentSearchBl _searchBl;

		public BaseSearchController(ILogger<TController> logger, IDocumentSearchBl searchBl,
			IHttpContextAccessor context)
			: base(context)
		{
			_searchBl = searchBl;
		}

		/// <summary>
		/// Начать поиск контейнера по хешу.
		/// </summary>
		/// <param name="hash">Строковое представление хэша.</param>
		/// <returns>Найденный контейнер.</returns>
		[HttpGet]
		[Route("byhash")]
		[LoggingFilterFactory(Enums.Logs.EventType.ContainerSearching)]
		public async Task<ActionResult<HandlerResult<DocumentList>>> SearchByHash(string hash)
		{
			// Validation returns a ready BadRequest, so the action returns it unchanged.
			if (!RequireValidHashString(hash, out var fail)) return fail;

			// After validation this cannot throw; the string is decoded a second time here.
			byte[] hashBytes = Convert.FromHexString(hash);

			// Documents holds the lazy filtered sequence, so Count and later enumeration during
			// serialization each apply the filter.
			System.Collections.Generic.IEnumerable<Container> containers = (await _searchBl.GetDocuments(hashBytes))
				.Where(UserCanViewContainer);
			var docs = new DocumentList()
			{
				Documents = containers,
				TotalRecords = containers.Count()
			};
			return Ok(HandlerResult<DocumentList>.Success(docs));
		}

		[HttpPost]
		[Route("byhash")]
		[LoggingFilterFactory(Enums.Logs.EventType.ContainerSearching)]
		public async Task<ActionResult<HandlerResult<DocumentList>>> SearchByHash(
			[FromForm] SearchContainerFileRequest file)
		{
			var containers = (await _searchBl.GetDocuments(file.ToDomainObject()))
				.Where(UserCanViewContainer);
			var docs = new DocumentList()
			{
				Documents = containers,
				TotalRecords = containers.Count()
			};
			return Ok(HandlerResult<DocumentList>.Success(docs));
		}

		/// <summary>
		/// Visible to a superuser, or to a caller holding Administrator or Read on the
		/// container's storage.
		/// </summary>
		private bool UserCanViewContainer(Container container)
			=> CurrentUser.IsSuperUser ||
				CurrentUser.HasClaim(container.Storage.Id, ClaimEnum.Administrator) ||
				CurrentUser.HasClaim(container.Storage.Id, ClaimEnum.Read);

		/// <summary>
		/// Accepts exactly 64 hex characters (32 bytes). Example: a 40-character hex string decodes
		/// to 20 bytes and fails on length. "xyz" or an odd-length string makes FromHexString throw
		/// FormatException, and that message goes back to the caller.
		/// </summary>
		private bool RequireValidHashString(string? hex, out ActionResult fail)
		{
			if (string.IsNullOrWhiteSpace(hex))
			{
				fail = BadRequest(HandlerResult<object>.Failure(
					"SearchNoHash", "Не передано значение хэш-суммы."));
				return false;
			}
			try
			{
				byte[] hashBytes = Convert.FromHexString(hex);
				const int sha256Bytes = 256 / 8;
				if (hashBytes.Length != sha256Bytes)
				{
					fail = BadRequest(HandlerResult<object>.Failure(
						"DocumentInvalidHashFormat",
						"Неправильная длина хэш-суммы."));
					return false;
				}
			}
			catch (FormatException e)
			{
				fail = BadRequest(HandlerResult<object>.Failure(
					"DocumentInvalidHashFormat", e.Message));
				return false;
			}
			// The caller reads fail only when false is returned, so null is never used here.
			fail = null!;
			return true;
		}
	}
}
