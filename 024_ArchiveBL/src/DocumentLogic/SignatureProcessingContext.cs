using Archive.Cryptography.SignatureEnhance;
using Archive.Enums;
using NortaVio.Archive.Base;
using System;

namespace Archive.BL.DocumentLogic
{
    /// <summary>
    /// Класс хранения входных данных для обработки подписи.
    /// </summary>
    public class SignatureProcessingContext
    {
        /// <summary>
        /// Идентификатор подписи.
        /// </summary>
        public required long SignatureId { get; set; }

        /// <summary>
        /// Количество подписавших.
        /// </summary>
        public int? NumberOfSigners { get; set; }

        public string IssuerCn;

        /// <summary>
        /// Дополнительные сервисы.
        /// </summary>
        public Option<AdditionalServices[]>[] AdditionalServices = Array.Empty<Option<AdditionalServices[]>>();
    }
}
