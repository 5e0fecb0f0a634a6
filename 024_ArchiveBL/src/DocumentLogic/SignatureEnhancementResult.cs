using Archive.BE.Signature;
using Archive.Enums;
using System;

namespace Archive.BL.DocumentLogic
{
    /// <summary>
    /// Класс хранения результата обработки подписи.
    /// </summary>
    public class SignatureEnhancementResult
    {
        /// <summary>
        /// Статус обработки.
        /// </summary>
        public required DocumentEnums.ContainerStatus NewStatus { get; set; }

        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        public required string ErrorMessage { get; set; }

        /// <summary>
        /// Подпись.
        /// </summary>
        public required Signature Signature { get; set; }

        /// <summary>
        /// Время окончания обработки подписи.
        /// </summary>
        public required DateTimeOffset FineshedAt { get; set; }
    }
}
