using Archive.Enums.DbStore;
using static Archive.Enums.DocumentEnums;
using Archive.Enums.Policys;
using Archive.Helpers;
using Archive.Web.Model.BaseWebModels;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Archive.Web.Common.Base
{
	/// <summary>
	/// Base for reference-list endpoints; each action maps an enum to id/description pairs so
	/// clients need no hard-coded value tables.
	/// </summary>
	public abstract class BaseDictionaryController : ControllerBase
	{
		[HttpGet]
		[Route("policys")]
		public ActionResult<HandlerResult<List<KeyValuePair<int, string>>>> GetPolicysValues()
		{
			// Lists claim values, the same ones checked per storage when deciding who can view a
			// container.
			var enumValues = GetEnumKeyValuePairs(typeof(ClaimEnum));
			return Ok(HandlerResult<List<KeyValuePair<int, string>>>.Success(enumValues));
		}

		/// <summary>
		/// Функция для получения статусов контейнеров.
		/// </summary>
		/// <returns>Список кортежей, первый аргумент которого - id статуса, второй - название.</returns>
		[HttpGet]
		[Route("statuses")]
		public ActionResult<HandlerResult<List<KeyValuePair<int, string>>>> GetStatuses()
		{
			var enumValues = GetEnumKeyValuePairs(typeof(ContainerStatus));
			return Ok(HandlerResult<List<KeyValuePair<int, string>>>.Success(enumValues));
		}

		/// <summary>
		/// Метод для получения возможных типов сохранения документа.
		/// </summary>
		/// <returns>Список кортежей, первый аргумент которого - id типа, второй - название.</returns>
		[HttpGet]
		[Route("savetypes")]
		public ActionResult<HandlerResult<List<KeyValuePair<int, string>>>> GetSaveTypes()
		{
			var enumValues = GetEnumKeyValuePairs(typeof(ContainerSaveType));
			return Ok(HandlerResult<List<KeyValuePair<int, string>>>.Success(enumValues));
		}

		/// <summary>
		/// Получение списка индексов логирования.
		/// </summary>
		/// <returns>Список индексов логирования.</returns>
		[HttpGet]
		[Route("logindexes")]
		public ActionResult<HandlerResult<List<string>>> GetLogIndexes()
		{
			// Fixed index patterns; the trailing asterisk matches every dated index with that
			// prefix.
			var values = new List<string> { "archive.web-*", "archive.consumer-*" };
			return Ok(HandlerResult<List<string>>.Success(values));
		}

		/// <summary>
		/// Получение списка режимов доступности ненормативных хранилищ.
		/// </summary>
		[HttpGet]
		[Route("dbavailabilitys")]
		public ActionResult<HandlerResult<List<KeyValuePair<int, string>>>> GetDbAvailabilitys()
		{
			var enumValues = GetEnumKeyValuePairs(typeof(DbAvailability));
			return Ok(HandlerResult<List<KeyValuePair<int, string>>>.Success(enumValues));
		}

		/// <summary>
		/// Метод для получения возможных статусов подписанного документа.
		/// </summary>
		/// <returns>Список кортежей, первый аргумент которого - id статуса, второй - название.</returns>
		[HttpGet]
		[Route("signeddocuments")]
		public ActionResult<HandlerResult<List<KeyValuePair<int, string>>>> GetSignedDocumentStatuses()
		{
			var enumValues = GetEnumKeyValuePairs(typeof(SignedDocumentStatus));
			return Ok(HandlerResult<List<KeyValuePair<int, string>>>.Success(enumValues));
		}
		/// <summary>
		/// Pairs each enum member's integer value with its description; members come in ascending
		/// order of their underlying values.
		/// </summary>
		private static List<KeyValuePair<int, string>> GetEnumKeyValuePairs(Type type)
		{
			return Enum.GetValues(type)
				.Cast<Enum>()
				.Select(element =>
				{
					// Convert.ToInt32 throws OverflowException for an enum whose underlying values
					// fall outside the int range.
					return new KeyValuePair<int, string>(Convert.ToInt32(element), element.GetDescription());
				})
				.ToList();
		}
	}
}
