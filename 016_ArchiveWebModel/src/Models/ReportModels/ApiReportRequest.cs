using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Archive.Web.Model.Models.ReportModels
{
    /// <summary>
    /// Представление тела запроса на формирования отчётов, обращающихся к API
    /// </summary>
    public class ApiReportRequest : IValidatableObject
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

        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            if (DateFrom == default || DateTo == default)
                yield return new ValidationResult("Не указаны даты, охватываемые отчётом.", new[] { nameof(DateFrom), nameof(DateTo) });
        }
    }
}
