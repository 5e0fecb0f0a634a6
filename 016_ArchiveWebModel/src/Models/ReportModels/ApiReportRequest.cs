using System.ComponentModel.DataAnnotations;

namespace Archive.Web.Model.Models.ReportModels
{
    /// <summary>
    /// Представление тела запроса на формирования отчётов, обращающихся к API
    /// </summary>
    public class ApiReportRequest
    {
        /// <summary>
        /// Дата, с которой необходимо взять документы для формирования отчёта
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Не указаны даты, охватываемые отчётом.")]
        public DateTime DateFrom { get; set; }

        /// <summary>
        /// Дата, по которую необходимо взять документы для формирования отчёта
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Не указаны даты, охватываемые отчётом.")]
        public DateTime DateTo { get; set; }
    }
}
