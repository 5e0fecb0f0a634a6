/*
 * Serves the reports HTTP API under api/reports: listing report requests, creating them, deleting
 * them, and reading a finished report as JSON or CSV. Persistence and lookups go through
 * IReportRepository, and each new request is also sent as a queue message through IQueueService.
 * Both read endpoints run the same gate before loading data: the report must exist, be visible
 * through the current user's manageable storages, and be in the Ready status. The nested classes
 * define the request and response shapes, and storage and report totals are summed from child
 * counts each time Data is read. Every action opens a logging scope that is disposed in its
 * finally block.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Archive.BE;
using Archive.BE.Auth;
using Archive.BE.RequestModels;
using Archive.Common.Utilities;
using Archive.DAL;
using Archive.Helpers;
using Archive.Services.MessageBroker.Common;
using Archive.Services.RabbitMq;
using Archive.Web.Common.Base;
using Archive.Web.Model.BaseWebModels;
using Archive.Web.Model.Models.UserModel;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace Archive.AdminApi.Controllers;

/// <summary>
/// Контроллер отчётов
/// </summary>
[ApiController]
[Route("api/reports")]
[Tags("Отчёты")]
public class ReportController : BaseApiController
{
	private readonly ReportControllerLogger _logger;
	/// <summary>
	/// Every query, save and delete in the actions below goes through this repository.
	/// </summary>
	private readonly IReportRepository _reports;
	private readonly IQueueService _queue;

	public ReportController(
		IHttpContextAccessor contextAccessor,
		ReportControllerLogger logger,
		IReportRepository reports,
		IQueueService queue)
		: base(contextAccessor) {
		_logger = logger;
		_reports = reports;
		_queue = queue;
	}

	/// <summary>
	/// Получить CSV-файл с данными отчёта
	/// </summary>
	[HttpGet("{id}/data/csv")]
	[ProducesResponseType((int)HttpStatusCode.OK)]
	[ProducesResponseType((int)HttpStatusCode.Forbidden)]
	[ProducesResponseType((int)HttpStatusCode.NotFound)]
	[ProducesResponseType((int)HttpStatusCode.InternalServerError)]
	public async Task<ActionResult> GetReportDataCsvAsync(string id, CancellationToken cancellationToken) {
		// The scope is disposed in finally, so it closes on every return path and on exceptions.
		// The null-conditional call allows BeginFunctionScope to return null.
		var loggingScope = _logger.BeginFunctionScope();
		try {
			var sw = Stopwatch.StartNew();
			_logger.DebugFunctionBegin();
			var reportExists = await _reports.ReportRequestExistsByIdAsync(id, cancellationToken);
			if (!reportExists) {
				return NotFound(HandlerResult.Failure("ReportNotFound", "Отчёт не найден."));
			}
			// A report the user may not view gets the same NotFound body as a missing one, so the
			// response does not reveal whether the id exists.
			var canView = await _reports.CanViewReportAsync(id, CurrentUser.Manageable, cancellationToken);
			if (!canView) {
				return NotFound(HandlerResult.Failure("ReportNotFound", "Отчёт не найден."));
			}
			var domainReport = await _reports.GetReportRequestAsync(id, cancellationToken);
			// Any status other than Ready gives 400 ReportNotReady, and no data is read.
			if (domainReport.Status != BE.ReportStatus.Ready) {
				return BadRequest(HandlerResult.Failure("ReportNotReady", "Отчёт не готов."));
			}
			var data = await _reports.GetReportDataAsync(id, cancellationToken);
			var storages = await _reports.ResolveStorageNamesAsync(cancellationToken);
			var users = await _reports.ResolveUserNamesAsync(cancellationToken);
			var csvCollection = new StringBuilder();
			// The header has eight semicolon-separated columns. Each row below fills them in this
			// order.
			csvCollection.AppendLine("storageId;storageName;userId;userName;archived;error;other;total");
			// Join is an inner join. A storage in the report data with no entry in the name list
			// produces no rows. A duplicated id in the name list repeats that storage's rows.
			foreach (var storage in data.Storages.Join(storages, x => x.StorageId, y => y.Id, (x, y) => new {
				         Info = y,
				         x.Users
			         })) {
				// Users are inner-joined the same way, so users missing from the resolved name
				// list are left out of the CSV.
				foreach (var user in storage.Users.Join(users, x => x.UserId, y => y.Id, (x, y) => new {
					         Info = y,
					         x.Data
				         })) {
					// Only names are quoted, with inner quotes doubled. For example, a storage
					// named Main "A" is written as "Main ""A""". Ids and counts are written bare.
					csvCollection.AppendLine(
						$"{storage.Info.Id};\"{storage.Info.Name.Replace("\"", "\"\"")}\";{user.Info.Id};\"{user.Info.Name.Replace("\"", "\"\"")}\";{user.Data.Archived};{user.Data.Error};{user.Data.Other};{user.Data.Total}");
				}
			}
			// The UTF-8 byte order mark (EF BB BF) is placed before the encoded text, so the
			// returned file begins with it.
			var bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(csvCollection.ToString())).ToArray();
			_logger.DebugFunctionEnd(sw.ElapsedMilliseconds);
			// The download name is always report.csv, whatever the report id.
			return File(bytes, "text/csv", "report.csv");
		}
		finally {
			loggingScope?.Dispose();
		}
	}

	/// <summary>
	/// Получить данные отчёта
	/// </summary>
	[HttpGet("{id}/data")]
	[ProducesResponseType((int)HttpStatusCode.OK)]
	[ProducesResponseType((int)HttpStatusCode.Forbidden)]
	[ProducesResponseType((int)HttpStatusCode.NotFound)]
	[ProducesResponseType((int)HttpStatusCode.InternalServerError)]
	public async Task<ActionResult<HandlerResult<ReportDataResponseApi>>> GetReportDataAsync(string id,
		CancellationToken cancellationToken) {
		var loggingScope = _logger.BeginFunctionScope();
		try {
			var sw = Stopwatch.StartNew();
			_logger.DebugFunctionBegin();
			// Same existence, visibility and Ready checks as the CSV action, returning the same
			// error codes.
			var reportExists = await _reports.ReportRequestExistsByIdAsync(id, cancellationToken);
			if (!reportExists) {
				return NotFound(HandlerResult.Failure("ReportNotFound", "Отчёт не найден."));
			}
			var canView = await _reports.CanViewReportAsync(id, CurrentUser.Manageable, cancellationToken);
			if (!canView) {
				return NotFound(HandlerResult.Failure("ReportNotFound", "Отчёт не найден."));
			}
			var domainReport = await _reports.GetReportRequestAsync(id, cancellationToken);
			if (domainReport.Status != BE.ReportStatus.Ready) {
				return BadRequest(HandlerResult.Failure("ReportNotReady", "Отчёт не готов."));
			}
			var storages = await _reports.ResolveStorageNamesAsync(cancellationToken);
			var users = await _reports.ResolveUserNamesAsync(cancellationToken);
			var data = await _reports.GetReportDataAsync(id, cancellationToken);
			// Names are found with Where plus FirstOrDefault instead of a join. An id with no
			// matching name is still returned, with a null name, and the first match wins on
			// duplicates. Each lookup scans the whole list once per storage or user.
			var result = new ReportDataResponseApi {
				Storages = data.Storages.Select(storage => new StorageDataResponseApi {
					StorageId = storage.StorageId,
					StorageName = storages.Where(y => y.Id == storage.StorageId).Select(y => y.Name).FirstOrDefault(),
					Users = storage.Users.Select(user => new UserDataResponseApi {
						UserId = user.UserId,
						UserName = users.Where(y => y.Id == user.UserId).Select(y => y.Name).FirstOrDefault(),
						Data = new DataResponseApi {
							Archived = user.Data.Archived,
							Error = user.Data.Error,
							Other = user.Data.Other,
							Total = user.Data.Total
						}
					}).ToList()
				}).ToList()
			};
			_logger.DebugFunctionEnd(sw.ElapsedMilliseconds);
			return Ok(HandlerResult.Success<ReportDataResponseApi>(result));
		}
		finally {
			loggingScope?.Dispose();
		}
	}

	/// <summary>
	/// Получить коллекцию запросов на отчёты
	/// </summary>
	[HttpPost]
	[Route("")]
	[ProducesResponseType((int)HttpStatusCode.OK)]
	[ProducesResponseType((int)HttpStatusCode.BadRequest)]
	[ProducesResponseType((int)HttpStatusCode.InternalServerError)]
	public async Task<ActionResult<HandlerResult<List<ReportResponseApi>>>> GetReportsAsync(
		[FromBody] GetReportsRequestApi request, CancellationToken cancellationToken) {
		var loggingScope = _logger.BeginFunctionScope();
		try {
			var sw = Stopwatch.StartNew();
			_logger.DebugFunctionBegin();
			// Page and Amount are both required. StorageId may be null and is passed to the filter
			// as is.
			if (request.Page == null || request.Amount == null) {
				return BadRequest(HandlerResult.Failure("InvalidRequest", "Page and amount must be specified."));
			}
			var manageable = CurrentUser.Manageable;
			// Paging, the optional storage and the user's manageable storages all go to the
			// repository in one filter.
			var reports = await _reports.GetReportsAsync(new ReportFilter {
				Page = request.Page.Value,
				Amount = request.Amount.Value,
				StorageId = request.StorageId,
				Manageable = manageable
			}, cancellationToken);
			_logger.DebugValue(nameof(reports), reports);
			// Progress is requested only for the ids on this page. Despite the Task suffix, each
			// call is awaited at once, so the three calls run one after another and the
			// reassignments below only rename results.
			var progressesTask =
				await _reports.GetProgressAsync(reports.Select(x => x.Id.ToString()).ToList(), cancellationToken);
			// CountAsync receives only the manageable list, not the page or StorageId values.
			var totalCountTask = await _reports.CountAsync(manageable, cancellationToken);
			var storages = await _reports.ResolveStorageNamesAsync(cancellationToken);
			var progresses = progressesTask;
			var totalCount = totalCountTask;
			_logger.DebugValue(nameof(progresses), progresses);
			_logger.DebugValue(nameof(totalCount), totalCount);
			// Reports are inner-joined to progress entries on the id string against Item1. A
			// report with no progress entry is left off the page, and a duplicated entry repeats
			// the report. Created and FinalDate are sent as Unix seconds and Status as its integer
			// value.
			var result = new ReportCollectionResponseApi {
				Reports = reports.Join(progresses, report => report.Id.ToString(), progress => progress.Item1,
						(x, y) => new ReportResponseApi {
							Id = x.Id.ToString(),
							Status = (int)x.Status,
							Created = x.Created.ToUnixTimeSeconds(),
							FinalDate = x.AlignedFinalDate.ToUnixTimeSeconds(),
							Storages = storages.Where(z => x.StorageIds.Contains(z.Id))
								.Select(z => new StorageQuickLookApiResponse(z)).ToList(),
							Progress = y.Item2
						})
					.ToList(),
				Total = totalCount
			};
			_logger.DebugValue(nameof(result.Reports.Count), result.Reports.Count);
			_logger.DebugValue(nameof(result), result);
			_logger.DebugFunctionEnd(sw.ElapsedMilliseconds);
			return Ok(HandlerResult.Success(result));
		}
		finally {
			loggingScope?.Dispose();
		}
	}

	/// <summary>
	/// Создать запрос на отчёт
	/// </summary>
	[HttpPost]
	[Route("create")]
	[ProducesResponseType((int)HttpStatusCode.Created)]
	[ProducesResponseType((int)HttpStatusCode.Forbidden)]
	[ProducesResponseType((int)HttpStatusCode.InternalServerError)]
	public async Task<ActionResult<HandlerResult<Guid>>> CreateReportAsync(
		[FromBody] ReportCreateRequestApi request, CancellationToken cancellationToken) {
		var loggingScope = _logger.BeginFunctionScope();
		try {
			var sw = Stopwatch.StartNew();
			_logger.DebugFunctionBegin();
			// A missing or empty storageIds list is rejected with 400 before any permission check.
			if (request.StorageIds == null || request.StorageIds.Count == 0) {
				_logger.ErrorEmptyStorageIds();
				return BadRequest(HandlerResult.Failure("StorageIdsEmpty", "Не задано обязательное поле storageIds."));
			}
			// Superusers skip this check. For others, the ids Except returns (those requested but
			// not manageable) are logged as JSON. For example, requesting [1,2,5] with manageable
			// [1,2] logs [5].
			if (!CurrentUser.IsSuperUser &&
			    !request.StorageIds.Inside(CurrentUser.Manageable)) {
				var forbidden =
					JsonSerializer.Serialize(request.StorageIds.Except(CurrentUser.Manageable).ToList());
				_logger.ErrorForbiddenStorage(CurrentUser.SourceSystem.Id, forbidden);
				// Storages outside the user's scope are reported as not found, with 404, so the
				// reply does not show that they exist.
				return NotFound(HandlerResult.Failure("StorageDoesntExist", "Не удалось найти некоторые хранилища из запрошенных."));
			}
			// The request's finalDate is read as seconds since the Unix epoch with a zero offset.
			// FromUnixTimeSeconds throws ArgumentOutOfRangeException for values outside the
			// DateTimeOffset range.
			var domain = new ReportRequest {
				Id = Guid.NewGuid(),
				StorageIds = request.StorageIds,
				Created = DateTimeOffset.UtcNow,
				Status = BE.ReportStatus.InProgress,
				AlignedFinalDate = DateTimeOffset.FromUnixTimeSeconds(request.AlignedFinalDate)
			};
			var reportRequestId = domain.Id.ToString();
			_logger.DebugValue(nameof(domain.AlignedFinalDate), domain.AlignedFinalDate.ToUnixTimeSeconds());
			// The request record is saved before its data is initialised, and the queue message is
			// sent only after both awaits complete.
			await _reports.SaveReportRequestAsync(domain, cancellationToken);
			await _reports.InitReportDataAsync(domain, cancellationToken);
			var queueMessage = new ReportRequestQueueMessage {
				Id = reportRequestId
			};
			// If sending fails after the saves, the stored report stays in the InProgress status with
			// no message behind it.
			_queue.Send(queueMessage);
			// The Location header is the encoded request URL with "/" and the new id appended. For
			// a call to .../api/reports/create it becomes .../api/reports/create/{id}.
			var location = new Uri(Request.GetEncodedUrl() + "/" + reportRequestId);
			_logger.DebugFunctionEnd(sw.ElapsedMilliseconds);
			return Created(location, HandlerResult.Success(reportRequestId));
		}
		finally {
			loggingScope?.Dispose();
		}
	}

	/// <summary>
	/// Удалить отчёт
	/// </summary>
	[HttpDelete]
	[Route("destroy/{id}")]
	[ProducesResponseType((int)HttpStatusCode.NoContent)]
	[ProducesResponseType((int)HttpStatusCode.Forbidden)]
	[ProducesResponseType((int)HttpStatusCode.NotFound)]
	[ProducesResponseType((int)HttpStatusCode.InternalServerError)]
	public async Task<ActionResult> DestroyReportAsync(string id, CancellationToken cancellationToken) {
		var loggingScope = _logger.BeginFunctionScope();
		try {
			var sw = Stopwatch.StartNew();
			_logger.DebugFunctionBegin();
			// Only a superuser passes. Otherwise the error result set by RequireSuperuser is
			// returned as it is, and no visibility check against manageable storages is made.
			if (!RequireSuperuser(out var errorResult)) {
				return errorResult;
			}
			// Existence is checked first, so an unknown id gives 404 rather than reaching the
			// delete.
			var exists = await _reports.ReportRequestExistsByIdAsync(id, cancellationToken);
			if (!exists) {
				return NotFound(HandlerResult.Failure("ReportNotFound", "Отчёт не найден."));
			}
			await _reports.DeleteReportAsync(id, cancellationToken);
			_logger.DebugFunctionEnd(sw.ElapsedMilliseconds);
			return NoContent();
		}
		finally {
			loggingScope?.Dispose();
		}
	}

	/// <summary>
	/// Holds the per-status object counts. Nothing here ties Total to the sum of the other three
	/// fields.
	/// </summary>
	public class DataResponseApi
	{
		/// <summary>
		/// Количество архивированных объектов
		/// </summary>
		[JsonPropertyName("archived")]
		public required long Archived { get; set; }

		/// <summary>
		/// Количество объектов с ошибками
		/// </summary>
		[JsonPropertyName("error")]
		public required long Error { get; set; }
		
		/// <summary>
		/// Количество объектов без статуса
		/// </summary>
		[JsonPropertyName("other")]
		public required long Other { get; set; }

		/// <summary>
		/// Общее количество
		/// </summary>
		[JsonPropertyName("total")]
		public required long Total { get; set; }
	}

	/// <summary>
	/// One user's counts within a storage. UserName is null when the JSON endpoint finds no
	/// matching name.
	/// </summary>
	public class UserDataResponseApi
	{
		/// <summary>
		/// Идентификатор
		/// </summary>
		[JsonPropertyName("id")]
		public required int UserId { get; set; }

		/// <summary>
		/// Имя
		/// </summary>
		[JsonPropertyName("name")]
		public required string UserName { get; set; }

		/// <summary>
		/// Данные по объектам по типу статусов
		/// </summary>
		[JsonPropertyName("data")]
		public required DataResponseApi Data { get; set; }
	}

	/// <summary>
	/// Data is recomputed on every read by summing the users' counts, with a 0L seed, so an empty
	/// Users list gives zeros. For example, users with Archived 3 and 4 give Archived 7.
	/// </summary>
	public class StorageDataResponseApi
	{
		/// <summary>
		/// Идентификатор
		/// </summary>
		[JsonPropertyName("id")]
		public required int StorageId { get; set; }

		/// <summary>
		/// Имя
		/// </summary>
		[JsonPropertyName("name")]
		public required string StorageName { get; set; }

		/// <summary>
		/// Разрезы по пользователям
		/// </summary>
		[JsonPropertyName("users")]
		public required List<UserDataResponseApi> Users { get; set; }
		
		/// <summary>
		/// Общее количество объектов по типу статусов в хранилище
		/// </summary>
		[JsonPropertyName("data")]
		public DataResponseApi Data => new DataResponseApi {
			Archived = Users.Select(x => x.Data.Archived).Aggregate(0L, (acc, next) => acc + next),
			Error = Users.Select(x => x.Data.Error).Aggregate(0L, (acc, next) => acc + next),
			Other = Users.Select(x => x.Data.Other).Aggregate(0L, (acc, next) => acc + next),
			Total = Users.Select(x => x.Data.Total).Aggregate(0L, (acc, next) => acc + next)
		};
	}

	/// <summary>
	/// Ответ, содержащий данные отчёта
	/// </summary>
	public class ReportDataResponseApi
	{
		/// <summary>
		/// Разрез по хранилищам
		/// </summary>
		[JsonPropertyName("storages")]
		public required List<StorageDataResponseApi> Storages { get; set; }
		
		/// <summary>
		/// Общее количество объектов по типу статусов в отчёте
		/// </summary>
		[JsonPropertyName("data")]
		public DataResponseApi Data => new DataResponseApi {
			Archived = Storages.Select(x => x.Data.Archived).Aggregate(0L, (acc, next) => acc + next),
			Error = Storages.Select(x => x.Data.Error).Aggregate(0L, (acc, next) => acc + next),
			Other = Storages.Select(x => x.Data.Other).Aggregate(0L, (acc, next) => acc + next),
			Total = Storages.Select(x => x.Data.Total).Aggregate(0L, (acc, next) => acc + next)
		};
	}

	/// <summary>
	/// Отчёт
	/// </summary>
	public class ReportResponseApi
{
	/// <summary>
	/// Идентификатор
	/// </summary>
	[JsonPropertyName("id")]
	public required string Id { get; set; }

	/// <summary>
	/// Статус
	/// </summary>
	[JsonPropertyName("status")]
	public required int Status { get; set; }

	/// <summary>
	/// Хранилища
	/// </summary>
	[JsonPropertyName("storages")]
	public required List<StorageQuickLookApiResponse> Storages { get; set; }

	/// <summary>
	/// Дата окончания
	/// </summary>
	[JsonPropertyName("finalDate")]
	public required long FinalDate { get; set; }

	/// <summary>
	/// Дата создания
	/// </summary>
	[JsonPropertyName("created")]
	public required long Created { get; set; }
		
	/// <summary>
	/// Прогресс формирования
	/// </summary>
	[JsonPropertyName("progress")]
	public required double Progress { get; set; }
	}

	/// <summary>
	/// Total comes from CountAsync over all visible reports, so it can exceed Reports.Count, which
	/// covers one page.
	/// </summary>
	public class ReportCollectionResponseApi
	{
		/// <summary>
		/// Отчёты
		/// </summary>
		[JsonPropertyName("reports")]
		public required List<ReportResponseApi> Reports { get; set; }

		/// <summary>
		/// Количество всего
		/// </summary>
		[JsonPropertyName("total")]
		public required long Total { get; set; }
	}

	/// <summary>
	/// All fields are nullable so that absent values can be detected. GetReportsAsync rejects a
	/// null page or amount.
	/// </summary>
	public class GetReportsRequestApi
	{
		/// <summary>
		/// Идентификатор хранилища
		/// </summary>
		[JsonPropertyName("storageId")]
		public int? StorageId { get; set; }

		/// <summary>
		/// Номер страницы
		/// </summary>
		[JsonPropertyName("page")]
		public int? Page { get; set; }

		/// <summary>
		/// Количество объектов на странице
		/// </summary>
		[JsonPropertyName("amount")]
		public int? Amount { get; set; }
	}

	private class StorageTmp
	{
		public int Id { get; set; }
		public List<int> UserIds { get; set; }
	}

	/// <summary>
	/// Создание запроса на отчёт
	/// </summary>
	public class ReportCreateRequestApi
	{
		/// <summary>
		/// Идентификаторы хранилищ, по которым нужно сделать отчёт
		/// </summary>
		[JsonPropertyName("storageIds")]
		public List<int> StorageIds { get; set; }

		/// <summary>
		/// Дата окончания
		/// </summary>
		[JsonPropertyName("finalDate")]
		public long AlignedFinalDate { get; set; }
	}
}
